/*
 * Holds the mania playfield's column layout as static state and rebuilds it whenever ColumnCount
 * is assigned. That setter loads the skin's column config, checks its key code and key state
 * lists, then fills the per-column arrays of scales, rates, positions, keys and sprite names that
 * other code reads afterwards. Those arrays hold only defaults until the first assignment. Scroll
 * helpers turn the clamped scroll speed and a beat length into distances, position helpers map X
 * coordinates in a 512-wide space to columns, and two key-count helpers derive a column count from
 * a beatmap entry and, in one of them, the active mods.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Bindings = osu.Input.Bindings;

static class ColumnLayout
{
    /// <summary>
    /// Backing value for ScrollSpeed, read directly by both scroll distance helpers.
    /// </summary>
    private static int MANIA_SCROLL_SPEED = 10;
    internal static int DefaultScrollSpeed = 10;
    /// <summary>
    /// Starts at 60 but is replaced on every ColumnCount assignment by the skin's clamped
    /// targetFrameRate.
    /// </summary>
    internal static int ColumnPadding = 60;

    private static int numColumns = 7;

    /// <summary>
    /// These per-column arrays start sized for seven columns and are reallocated by the ColumnCount
    /// setter to match the new count, so indices beyond ColumnCount - 1 are never valid afterwards.
    /// </summary>
    internal static float[] ColumnScales = new float[numColumns];
    internal static float[] ColumnRates = new float[numColumns];
    internal static int[] ColumnWeights = new int[numColumns];
    internal static int[] ColumnPositions = new int[numColumns];
    internal static int AccumulatedWidth = 0;
    internal static int FullWidth = 0;

    internal static Keys[] ColumnKeys = new Keys[numColumns];
    internal static string[] ColumnSpriteNames = new string[numColumns];
    internal static string[] ColumnKeySpriteNames = new string[numColumns];

    /// <summary>
    /// Width of one column in the 512-wide coordinate space, for example 512 / 7 ≈ 73.14. It stays
    /// 0 until ColumnCount is first assigned, and GetColumnFromPosition divides by it.
    /// </summary>
    internal static float ColumnWidth;
    private static float MANIA_NOTE_HEIGHT = 0.18750F;
    private static float MANIA_NOTE_HEIGHT_MULTIPLIER = 0.10406F;
    private static int MANIA_BASE_HEIGHT = 30;
    /// <summary>
    /// Starts very large so the first computed column scale replaces it. The setter only ever
    /// lowers it, so it holds the smallest scale seen over all assignments, not just the current
    /// layout.
    /// </summary>
    internal static float MinColumnWidth = 2.1474836E+09F;
    internal static float DefaultColumnScale = 8.533333F;
    /// <summary>
    /// Set to 1 only for the eight-column layout. Every other count resets it to 0.
    /// </summary>
    internal static int SpecialColumnState = 0;
    /// <summary>
    /// Index of the column that gets different treatment, or -1 when the chosen layout has none.
    /// </summary>
    internal static int SpecialColumnIndex = -1;

    internal static int ScrollSpeed
    {
        get { return MANIA_SCROLL_SPEED; }
        // The value is clamped to 1..30 and then also written to the config, so assigning 45
        // stores and saves 30, and assigning 0 stores 1.
        set
        {
            MANIA_SCROLL_SPEED = (int)MathHelper.Clamp(value, 1, 30);
            ConfigManager.ManiaScrollSpeed = MANIA_SCROLL_SPEED;
        }
    }

    internal static int ColumnCount
    {
        get { return numColumns; }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set
        {
            // numColumns is assigned before the skin config is loaded and checked, so the config
            // is loaded for the new count.
            numColumns = value;
            SkinManager.LoadColumnConfig(value, true);

            InputSettings details = SkinManager.CurrentSettings;

            // The config must hold at least one key code per column and exactly one more key state
            // than key codes. For 7 columns that means at least 7 codes and, say, 9 codes with 10
            // states.
            if (details.keyCodes.Count < numColumns || details.keyStates.Count < numColumns + 1 || details.keyStates.Count != details.keyCodes.Count + 1)
            {
                throw new Exception("An error is occurred when getting beatmap details ");
            }

            // Fresh arrays are allocated every time, so any column the switch below does not fill
            // keeps null sprite names and the default Keys value.
            ColumnScales = new float[numColumns];
            ColumnRates = new float[numColumns];
            ColumnWeights = new int[numColumns];
            ColumnPositions = new int[numColumns];

            ColumnKeys = new Keys[numColumns];
            ColumnSpriteNames = new string[numColumns];
            ColumnKeySpriteNames = new string[numColumns];

            // The column width ignores the per-column weights. It is an even split of 512.
            ColumnWidth = 512F / numColumns;
            // Clamps targetFrameRate into 10..260: 300 becomes 260 and 0 becomes 10. The result
            // offsets every column position below.
            ColumnPadding = Math.Max(10, Math.Min(details.targetFrameRate, 260));

            AccumulatedWidth = 0;
            SpecialColumnState = 0;
            SpecialColumnIndex = -1;

            // Each key code is a column weight. For weight 30 the scale is 30 * 0.1875 / 30 =
            // 0.1875 and the rate is 0.10406 * 30 / 30 = 0.10406, so scale grows and rate shrinks
            // as weight grows. Positions run cumulatively: with padding 60 and weights 30, 30, the
            // columns sit at 60 and 90.
            for (int i = 0; i < numColumns; i++)
            {
                ColumnWeights[i] = details.keyCodes[i];
                ColumnScales[i] = ColumnWeights[i] * MANIA_NOTE_HEIGHT / MANIA_BASE_HEIGHT;
                ColumnRates[i] = MANIA_NOTE_HEIGHT_MULTIPLIER * MANIA_BASE_HEIGHT / ColumnWeights[i];

                ColumnPositions[i] = AccumulatedWidth + ColumnPadding;
                AccumulatedWidth += ColumnWeights[i];

                if (ColumnScales[i] < MinColumnWidth)
                    MinColumnWidth = ColumnScales[i];
            }

            // FullWidth also counts the key codes past the last column, so with 7 columns and 9
            // codes, entries 7 and 8 are added on top of AccumulatedWidth.
            FullWidth = AccumulatedWidth;

            for (int i = numColumns; i < details.keyCodes.Count; i++)
                FullWidth += details.keyCodes[i];

            // Only counts 4 to 8 assign keys and sprite names. Counts 9 and 10, and any other
            // value, leave those arrays at their fresh defaults.
            switch (numColumns)
            {
                // Four columns: the two inner columns use the quinary label and the outer two use
                // the quaternary label. KeyStyle picks which four of the bound keys map to the
                // columns.
                case 4:
                    for (int i = 0; i < numColumns; i++)
                    {
                        if (i == 1 || i == 2)
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quinaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quinaryLabel;
                        }
                        else
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quaternaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quaternaryLabel;
                        }
                    }
                    if (ConfigManager.KeyStyle == osu_common.BemaniKeyStyle.Default)
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key1);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key2);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key5);
                    }
                    else
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key6);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key7);
                    }

                    break;
                // Five columns alternate quaternary and quinary labels from the left. Only the
                // alternate key style marks the middle column (index 2) as special.
                case 5:
                    for (int i = 0; i < numColumns; i++)
                    {
                        if (i % 2 == 1)
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quinaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quinaryLabel;
                        }
                        else
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quaternaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quaternaryLabel;
                        }
                    }
                    if (ConfigManager.KeyStyle == osu_common.BemaniKeyStyle.Default)
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key1);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key2);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[4] = KeyBindings.GetKey(Bindings.Key5);
                    }
                    else
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key5);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key6);
                        ColumnKeys[4] = KeyBindings.GetKey(Bindings.Key7);

                        SpecialColumnIndex = 2;
                    }
                    break;
                // Six columns put the quinary label on columns 1 and 4. Only the default key style
                // marks column 0 as special.
                case 6:
                    for (int i = 0; i < numColumns; i++)
                    {
                        if (i == 1 || i == 4)
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quinaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quinaryLabel;
                        }
                        else
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quaternaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quaternaryLabel;
                        }
                    }
                    if (ConfigManager.KeyStyle == osu_common.BemaniKeyStyle.Default)
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key1);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key2);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key5);
                        ColumnKeys[4] = KeyBindings.GetKey(Bindings.Key6);
                        ColumnKeys[5] = KeyBindings.GetKey(Bindings.Key7);

                        SpecialColumnIndex = 0;
                    }
                    else
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key2);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key6);
                        ColumnKeys[4] = KeyBindings.GetKey(Bindings.Key7);
                        ColumnKeys[5] = KeyBindings.GetKey(Bindings.Key8);
                    }
                    break;
                // Seven columns give the centre column (index 3) the tertiary label and columns 1
                // and 5 the quinary label. Only the alternate key style marks the centre as
                // special.
                case 7:
                    for (int i = 0; i < numColumns; i++)
                    {
                        if (i == 3)
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.tertiaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.tertiaryLabel;
                        }
                        else if (i == 1 || i == 5)
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quinaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quinaryLabel;
                        }
                        else
                        {
                            ColumnKeySpriteNames[i] = details.secondaryLabel + details.quaternaryLabel;
                            ColumnSpriteNames[i] = details.primaryLabel + details.quaternaryLabel;
                        }
                    }
                    if (ConfigManager.KeyStyle == osu_common.BemaniKeyStyle.Default)
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key1);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key2);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[4] = KeyBindings.GetKey(Bindings.Key5);
                        ColumnKeys[5] = KeyBindings.GetKey(Bindings.Key6);
                        ColumnKeys[6] = KeyBindings.GetKey(Bindings.Key7);
                    }
                    else
                    {
                        ColumnKeys[0] = KeyBindings.GetKey(Bindings.Key2);
                        ColumnKeys[1] = KeyBindings.GetKey(Bindings.Key3);
                        ColumnKeys[2] = KeyBindings.GetKey(Bindings.Key4);
                        ColumnKeys[3] = KeyBindings.GetKey(Bindings.Key5);
                        ColumnKeys[4] = KeyBindings.GetKey(Bindings.Key6);
                        ColumnKeys[5] = KeyBindings.GetKey(Bindings.Key7);
                        ColumnKeys[6] = KeyBindings.GetKey(Bindings.Key8);

                        SpecialColumnIndex = 3;
                    }
                    break;
                // Eight columns are one special column plus seven regular ones. isVisible decides
                // whether the special column sits first or last, and startIndex records where the
                // seven regular keys begin.
                case 8:
                    SpecialColumnState = 1;
                    int startIndex = 0;
                    // Key sprite names start as tertiary at 0, then alternating from 1. They shift
                    // left by one below when the special column is last.
                    ColumnKeySpriteNames[0] = details.secondaryLabel + details.tertiaryLabel;
                    for (int i = 1; i < 8; i++)
                    {
                        if (i % 2 == 1)
                          ColumnKeySpriteNames[i] = details.secondaryLabel + details.quaternaryLabel;
                        else
                          ColumnKeySpriteNames[i] = details.secondaryLabel + details.quinaryLabel;
                    }
                    // Special column first: the regular columns 1..7 alternate quaternary and
                    // quinary, starting with quaternary at column 1, and the regular keys fill
                    // from index 1.
                    if (details.isVisible)
                    {
                      SpecialColumnIndex = 0;
                      startIndex = 1;
                      ColumnKeys[0] = KeyBindings.GetKey(Bindings.KeySpecial);
                      ColumnSpriteNames[0] = details.primaryLabel + details.tertiaryLabel;
                      for (int i = 1; i < 8; i++)
                      {
                        if (i % 2 == 1)
                          ColumnSpriteNames[i] = details.primaryLabel + details.quaternaryLabel;
                        else
                          ColumnSpriteNames[i] = details.primaryLabel + details.quinaryLabel;
                      }
                    }
                    else
                    {
                      // Special column last: the key sprite names shift left by one, giving
                      // quaternary, quinary, ... quaternary, tertiary. The column sprite names
                      // match, with even columns 0..6 quaternary and odd columns quinary.
                      // Array.Copy handles the overlapping source and destination correctly.
                      // startIndex stays 0, so the regular keys fill indices 0..6.
                      SpecialColumnIndex = 7;
                      ColumnKeys[7] = KeyBindings.GetKey(Bindings.KeySpecial);
                      ColumnSpriteNames[7] = details.primaryLabel + details.tertiaryLabel;
                      Array.Copy(ColumnKeySpriteNames, 1, ColumnKeySpriteNames, 0, 7);
                      ColumnKeySpriteNames[7] = details.secondaryLabel + details.tertiaryLabel;
                      for (int i = 0; i < 7; i++)
                      {
                        if (i % 2 == 1)
                          ColumnSpriteNames[i] = details.primaryLabel + details.quinaryLabel;
                        else
                          ColumnSpriteNames[i] = details.primaryLabel + details.quaternaryLabel;
                      }
                    }
                    // Each increment moves to the next column, so these seven assignments fill
                    // either 1..7 or 0..6 depending on where the special column was placed.
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key1);
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key2);
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key3);
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key4);
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key5);
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key6);
                    ColumnKeys[startIndex++] = KeyBindings.GetKey(Bindings.Key7);
                    break;
                case 9:
                case 10:
                    break;
            }
        }
    }

    /// <summary>
    /// Looks up the beat length at the given time and applies the same formula as
    /// ComputeScrollDistance. With speed 10, padding 100 and a beat length of 500 the result is 21
    /// * 10 * 100 / 500 = 42.
    /// </summary>
    internal static int ComputeScrollOffset(int time, int padding)
    {
        double offset = AudioEngine.BeatLengthAt(time, false);
        // The integer product is divided by a double, so the fraction is kept until the final cast
        // truncates it.
        return (int)(21 * MANIA_SCROLL_SPEED * padding / offset);
    }

    /// <summary>
    /// Same formula as ComputeScrollOffset, but the caller supplies the beat length directly, so a
    /// zero offset gives a non-finite double before the cast.
    /// </summary>
    internal static int ComputeScrollDistance(double offset, int padding)
    {
        return (int)(21 * MANIA_SCROLL_SPEED * padding / offset);
    }

    internal static int GetColumnFromPosition(Vector2 point, bool trustedOriginalCoordinates = false)
    {
        // For eight columns with original coordinates, the 512 width is split into seven bands,
        // and the result is shifted by one so it lands in columns 1..7. X = 100 gives floor(1.37)
        // = 1, and then column 2. Column 0 is never returned on this path.
        if (trustedOriginalCoordinates && numColumns == 8)
        {
            float unit = 512 / 7.0F;
            return Math.Min((int)Math.Floor(point.X / unit), 6) + 1;
        }
        // The result is capped at the last column, so X = 512 still maps to numColumns - 1. It has
        // no lower bound, so a negative X gives a negative index.
        return Math.Min((int)Math.Floor(point.X / ColumnWidth), numColumns - 1);
    }

    internal static int PowerOfTwo(int x)
    {
        // Computed in double and truncated, so x = 10 gives 1024 and x = -1 gives 0.5, which
        // truncates to 0.
        return (int)Math.Pow(2, x);
    }

    internal static Vector2 SnapToColumnCenter(Vector2 point)
    {
        // t1 is the column index under the point. For X = 100 with 7 columns, t1 = floor(700 /
        // 512) = 1, and the centre is 1.5 * 73.14, which truncates to 109. Only when X reaches the
        // right edge (t1 = 7) is the half column subtracted instead, giving 6.5 * 73.14 ≈ 475. Y
        // is kept unchanged.
        double t1 = Math.Floor(point.X * numColumns / 512.0F);
        return new Vector2((int)((t1 >= numColumns ? t1 - 0.5 : 0.5 + t1) * (512.0 / numColumns)), point.Y);
    }

    internal static int GetKeyCount(BeatmapEntry mp)
    {
      // Mania beatmaps store the key count in HpDrainRate. Other modes derive it from ApproachRate
      // - 1 clamped to 4..7, so AR 9 gives 7 and AR 3 gives 4.
      if (mp.Mode == osu_common.PlayModes.OsuMania)
        return mp.HpDrainRate;
      return Math.Max(4, Math.Min(mp.ApproachRate - 1, 7));
    }

    internal static int ResolveKeyCount(BeatmapEntry mp)
    {
      // Mania beatmaps return their stored count before any mods are checked.
      if (mp.Mode == osu_common.PlayModes.OsuMania)
        return mp.HpDrainRate;
      int defval = Math.Max(4, Math.Min(mp.ApproachRate - 1, 7));
      // When mod key counts are in use, the highest key mod present wins, checked from Key8 down
      // to Key4. Without any of them, the approach-rate default applies.
      if (InputState.UseModKeyCount)
      {
        if (ModFlags.ContainsFlag(InputState.CurrentScore.EnabledMods, osu_common.Mods.Key8))
          return 8;

        if (ModFlags.ContainsFlag(InputState.CurrentScore.EnabledMods, osu_common.Mods.Key7))
          return 7;

        if (ModFlags.ContainsFlag(InputState.CurrentScore.EnabledMods, osu_common.Mods.Key6))
          return 6;

        if (ModFlags.ContainsFlag(InputState.CurrentScore.EnabledMods, osu_common.Mods.Key5))
          return 5;

        if (ModFlags.ContainsFlag(InputState.CurrentScore.EnabledMods, osu_common.Mods.Key4))
          return 4;

        return defval;
      }
      // Otherwise a nonzero ModFlags.KeyCount overrides the default, and 0 means no override.
      int input = ModFlags.KeyCount;
      return input == 0 ? defval : input;
    }
}
