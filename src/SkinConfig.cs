/*
 * Reads one skin's skin.ini into a SkinConfig. Read drops "//" comments and blank lines, tracks
 * the current section header and splits each remaining line at its first colon. Lines in the
 * Colours section are parsed by TryParseColour into ColorsOption; lines in any other section, and
 * lines before the first header, go to Set. Set matches keys without regard to case and parses
 * values with ParseBool or ParseInt, passing the field's current value as the fallback, so a
 * malformed value keeps the default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A skin's settings, read from the skin.ini file in its folder: "Key: Value" lines under
/// [General], [Colours] and [Fonts] headers; "//" starts a comment. Keys that a skin leaves out
/// keep the defaults below.
/// </summary>
internal class SkinConfig
{
    internal const string FileName = "skin.ini";

    internal string Name = "Default";

    internal string Author = "";

    /// <summary>
    /// The skin format version; 1 is the oldest layout, "latest" reads as 2.
    /// </summary>
    internal double Version = 2;

    internal bool SliderBallFlip;

    internal bool LayeredHitSounds = true;

    /// <summary>
    /// Combo bursts are picked at random instead of in turn.
    /// </summary>
    internal bool RandomSampleOrder;

    /// <summary>
    /// The sample numbers that combo bursts play; empty plays the default bursts.
    /// </summary>
    internal List<int> ComboBurstSamples = new List<int>();

    internal bool AllowMilestoneEffects = true;

    internal bool ShowLetterbox;

    internal bool SpinnerFrequencyModulate = true;

    internal bool SpinnerNoBlink;

    internal SliderStyle SliderStyle = SliderStyle.MmSliders;

    /// <summary>
    /// Every colour of the [Colours] section by its key (Combo1, SliderBorder, ...).
    /// </summary>
    internal Dictionary<string, Color> ColorsOption = new Dictionary<string, Color>();

    /// <summary>
    /// The colour slider tracks are drawn in instead of the combo colour; transparent for none.
    /// </summary>
    internal Color hru = Color.TransparentWhite;

    internal string FontHitCircle = "default";

    internal int FontHitCircleOverlap = -2;

    internal string ScoreFont = "score";

    internal int ScoreFontOverlap;

    internal string ComboFont = "score";

    internal int ComboFontOverlap;

    /// <summary>
    /// The combo colours (Combo1 to Combo8 in order); the default ones when the skin has none.
    /// </summary>
    internal List<Color> ComboColours
    {
        get
        {
            // A new list is built on every get, so changing it does not change the config.
            List<Color> colours = new List<Color>();
            for (int i = 1; i <= 8; i++)
            {
                Color colour;
                // ColorsOption uses the dictionary's default case-sensitive comparer and stores
                // keys as written, so a line "combo1: ..." is not found here. Gaps are skipped:
                // with only Combo1 and Combo3 set, the list has two colours in that order.
                if (ColorsOption.TryGetValue("Combo" + i, out colour))
                {
                    colours.Add(colour);
                }
            }
            // The defaults are used only when none of Combo1 to Combo8 was found.
            if (colours.Count == 0)
            {
                colours.AddRange(SkinManager.DefaultComboColours);
            }
            return colours;
        }
    }

    /// <summary>
    /// Reads the skin.ini of a folder; a folder without one gives the defaults, named after the
    /// folder.
    /// </summary>
    internal static SkinConfig Read(string folder)
    {
        SkinConfig config = new SkinConfig();
        // Trimming the trailing separator makes "Skins/Foo/" give "Foo" instead of an empty name.
        config.Name = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
        string path = Path.Combine(folder, FileName);
        if (!File.Exists(path))
        {
            return config;
        }

        // Stays empty until the first header, and such lines are handled like [General] ones.
        string section = "";
        foreach (string rawLine in File.ReadAllLines(path))
        {
            string line = rawLine;
            // The cut happens before trimming, so a value that contains "//" is cut there as well.
            int comment = line.IndexOf("//", StringComparison.Ordinal);
            if (comment >= 0)
            {
                line = line.Substring(0, comment);
            }
            line = line.Trim();
            if (line.Length == 0)
            {
                continue;
            }
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                // Any header is accepted; lines under an unknown section still reach Set.
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }

            int colon = line.IndexOf(':');
            // Skips lines with no colon and lines with an empty key. The split is at the first
            // colon, so "Name: a:b" gives the value "a:b".
            if (colon <= 0)
            {
                continue;
            }
            string key = line.Substring(0, colon).Trim();
            string value = line.Substring(colon + 1).Trim();

            if (section.Equals("Colours", StringComparison.OrdinalIgnoreCase))
            {
                Color colour;
                if (TryParseColour(value, out colour))
                {
                    // A later line with the same key overwrites an earlier one, and an unparseable
                    // colour leaves the earlier value in place.
                    config.ColorsOption[key] = colour;
                    if (key.Equals("SliderTrackOverride", StringComparison.OrdinalIgnoreCase))
                    {
                        // The colour stays in ColorsOption under the key as written and is also
                        // copied to hru.
                        config.hru = colour;
                    }
                }
                continue;
            }

            config.Set(key, value);
        }

        return config;
    }

    private void Set(string key, string value)
    {
        // Lower-casing makes key matching case-insensitive; keys that match no case are ignored.
        switch (key.ToLowerInvariant())
        {
            case "name":
                Name = value;
                break;
            case "author":
                Author = value;
                break;
            case "version":
                double version;
                // "latest" gives 2, "2.5" gives 2.5, and an unparseable value such as "abc" gives
                // 1 rather than keeping the current value.
                Version = value.Equals("latest", StringComparison.OrdinalIgnoreCase) ? 2 : double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out version) ? version : 1;
                break;
            case "sliderballflip":
                SliderBallFlip = ParseBool(value, SliderBallFlip);
                break;
            case "layeredhitsounds":
                LayeredHitSounds = ParseBool(value, LayeredHitSounds);
                break;
            case "comboburstrandom":
                RandomSampleOrder = ParseBool(value, RandomSampleOrder);
                break;
            case "customcomboburstsounds":
                // Clearing first means the last such line wins. Parts that are not integers are
                // dropped: "1, x,3" gives [1, 3].
                ComboBurstSamples.Clear();
                foreach (string part in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int sample;
                    if (int.TryParse(part.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out sample))
                    {
                        ComboBurstSamples.Add(sample);
                    }
                }
                break;
            case "allowmilestoneeffects":
                AllowMilestoneEffects = ParseBool(value, AllowMilestoneEffects);
                break;
            case "showletterbox":
                ShowLetterbox = ParseBool(value, ShowLetterbox);
                break;
            case "spinnerfrequencymodulate":
                SpinnerFrequencyModulate = ParseBool(value, SpinnerFrequencyModulate);
                break;
            case "spinnernoblink":
                SpinnerNoBlink = ParseBool(value, SpinnerNoBlink);
                break;
            case "sliderstyle":
                int style;
                // Only integers that name a defined SliderStyle member are taken; anything else
                // keeps the current style.
                if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out style) && Enum.IsDefined(typeof(SliderStyle), style))
                {
                    SliderStyle = (SliderStyle)style;
                }
                break;
            case "hitcircleprefix":
                FontHitCircle = value;
                break;
            case "hitcircleoverlap":
                FontHitCircleOverlap = ParseInt(value, FontHitCircleOverlap);
                break;
            case "scoreprefix":
                ScoreFont = value;
                break;
            case "scoreoverlap":
                ScoreFontOverlap = ParseInt(value, ScoreFontOverlap);
                break;
            case "comboprefix":
                ComboFont = value;
                break;
            case "combooverlap":
                ComboFontOverlap = ParseInt(value, ComboFontOverlap);
                break;
        }
    }

    private static bool ParseBool(string value, bool fallback)
    {
        // Only "1", "0", "true" and "false" (any case) are recognised; a value such as "yes"
        // returns the fallback.
        if (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        if (value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }
        return fallback;
    }

    private static int ParseInt(string value, int fallback)
    {
        int result;
        // Only whole numbers parse: "1.5" or an empty value returns the fallback.
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : fallback;
    }

    /// <summary>
    /// "R,G,B" or "R,G,B,A" with channels 0 to 255.
    /// </summary>
    private static bool TryParseColour(string value, out Color colour)
    {
        colour = Color.White;
        string[] parts = value.Split(',');
        // Fewer than three parts fails. Parts beyond the fourth are ignored by the loop below.
        if (parts.Length < 3)
        {
            return false;
        }
        // Alpha starts at 255, so a three-part value is opaque.
        byte[] channels = new byte[4] { 0, 0, 0, 255 };
        for (int i = 0; i < parts.Length && i < 4; i++)
        {
            int channel;
            if (!int.TryParse(parts[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out channel))
            {
                // One non-integer among the first four parts fails the whole colour, and Read then
                // leaves ColorsOption unchanged for that key.
                return false;
            }
            // Out-of-range channels are clamped: "300,-5,10" gives 255, 0, 10 with alpha 255.
            channels[i] = (byte)Math.Max(0, Math.Min(255, channel));
        }
        colour = new Color(channels[0], channels[1], channels[2], channels[3]);
        return true;
    }
}
