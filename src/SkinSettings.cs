/*
 * Holds skin options as fields with defaults, and the constructor fills a table of ten named
 * colours. Five entries are copied from the first five entries of SkinManager.DefaultComboColours,
 * and the other five are fixed colours.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;

internal class SkinSettings {
  internal bool hasOverrides;

  public string skinName;

  public bool useCustomHud;

  public bool useCustomCursor;

  public bool useCustomLayout;

  internal Dictionary<string, Color> colorsByName = new Dictionary<string, Color>();

  internal bool showCombo = true;

  internal bool showScore = true;

  internal bool showHealth = true;

  /// <summary>
  /// Both font fields hold strings that are also keys in colorsByName.
  /// </summary>
  internal string hitCircleFont = "DColour2";

  internal string scoreFont = "KeyImageColor1";

  internal int comboFontSize = 10;

  public string hitCircleSuffix = "";

  public string sliderSuffix = "";

  public int hitCircleFrames = 3;

  public int sliderFrames = 3;

  public bool useSliderBallColors = true;

  public bool useComboColors = true;

  public bool useHitCircleOverlay = true;

  public bool useSliderOverlay = true;

  internal int layerOverride = -1;

  public List<int> sampleIndices = new List<int>();

  public SliderStyle sliderStyle = SliderStyle.PeppySliders;

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal SkinSettings() : base() {
    // Dictionary.Add throws on a duplicate key, so each name here must be unique, and later
    // changes to an existing name must go through the indexer. DefaultComboColours needs at least
    // five entries, or indexing it here throws.
    colorsByName.Add("DColour1", SkinManager.DefaultComboColours[0]);
    colorsByName.Add("DColour2", SkinManager.DefaultComboColours[1]);
    colorsByName.Add("DColour3", SkinManager.DefaultComboColours[2]);
    colorsByName.Add("KeyImageColor1", SkinManager.DefaultComboColours[3]);
    colorsByName.Add("KeyImageColor2", SkinManager.DefaultComboColours[4]);
    // The entries from here on use fixed colours instead of the shared defaults.
    colorsByName.Add("KeyImageFlashingColour", new Color(255, 255, 255));
    colorsByName.Add("DColourS", new Color(77, 139, 217));
    colorsByName.Add("DColourN", Color.Black);
    colorsByName.Add("ScorebarColour", Color.White);
    colorsByName.Add("IssueColour", Color.LightPink);
  }
}
