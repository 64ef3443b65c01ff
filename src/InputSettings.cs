/*
 * Holds input-related settings as plain fields with set starting values; the empty constructor
 * leaves all setup to the field initialisers. The lists are only given capacity hints, so they
 * start empty.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

internal class InputSettings {
  internal bool isActive;

  internal int defaultCount = 7;

  internal List<Keys> heldKeys = new List<Keys>(10);

  /// <summary>
  /// These label strings match keys that SkinSettings adds to its colour dictionary.
  /// </summary>
  internal string primaryLabel = "DColour1";

  internal string secondaryLabel = "DColour2";

  internal string tertiaryLabel = "KeyImageColor1";

  internal string quaternaryLabel = "DColourN";

  internal string quinaryLabel = "DColourS";

  internal bool isVisible = true;

  internal System.Collections.Generic.List<int> keyCodes = new System.Collections.Generic.List<int>(10);

  internal int targetFrameRate = 60;

  internal List<bool> keyStates = new List<bool>(11);

  internal Dictionary<string, Color> colorsByName = new Dictionary<string, Color>(10);

  [MethodImpl(MethodImplOptions.NoInlining)]
  internal InputSettings() : base() {
  }
}
