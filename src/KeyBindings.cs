using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using osu.Input;

/// <summary>
/// The key of each binding, looked up both ways. A binding not in the configuration has its
/// default key; a rebound one is kept in the configuration as "Key" + its name.
/// </summary>
internal static class KeyBindings
{
    /// <summary>
    /// The names shown in the key bindings list, one for each value of Bindings in order. A name
    /// starting with '_' is a heading.
    /// </summary>
    internal static readonly string[] bfs =
    {
        "",
        "_In game",
        "Pause",
        "Skip",
        "Toggle scoreboard",
        "Toggle chat",
        "Toggle extended chat",
        "Increase audio offset",
        "Decrease audio offset",
        "Volume up",
        "Volume down",
        "_Standard mode",
        "Left click",
        "Right click",
        "_Taiko mode",
        "Drum centre (left)",
        "Drum centre (right)",
        "Drum rim (left)",
        "Drum rim (right)",
        "_Catch mode",
        "Move left",
        "Move right",
        "Dash",
        "_Key mode",
        "Special key",
        "Key 1",
        "Key 2",
        "Key 3",
        "Key 4",
        "Key 5",
        "Key 6",
        "Key 7",
        "Key 8",
        "Key 9",
        "_Mod select",
        "Easy",
        "No Fail",
        "Half Time",
        "Hard Rock",
        "Sudden Death",
        "Double Time",
        "Hidden",
        "Flashlight",
        "Relax",
        "Autopilot",
        "Spun Out",
        "Auto",
        "No Video",
        "_Editor",
        "Select tool",
        "Circle tool",
        "Slider tool",
        "Spinner tool",
        "New combo",
        "Whistle",
        "Finish",
        "Clap",
        "Grid snap",
        "Distance snap",
        "Note lock",
        "Nudge left",
        "Nudge right",
    };

    private static readonly Dictionary<Bindings, Keys> defaults = new Dictionary<Bindings, Keys>
    {
        { Bindings.Pause, Keys.Escape },
        { Bindings.Skip, Keys.Space },
        { Bindings.ToggleScoreboard, Keys.Tab },
        { Bindings.ToggleChat, Keys.F8 },
        { Bindings.ToggleExtendedChat, Keys.F9 },
        { Bindings.IncreaseAudioOffset, Keys.OemPlus },
        { Bindings.DecreaseAudioOffset, Keys.OemMinus },
        { Bindings.VolumeIncrease, Keys.Up },
        { Bindings.VolumeDecrease, Keys.Down },
        { Bindings.OsuLeft, Keys.Z },
        { Bindings.OsuRight, Keys.X },
        { Bindings.TaikoInnerLeft, Keys.X },
        { Bindings.TaikoInnerRight, Keys.C },
        { Bindings.TaikoOuterLeft, Keys.Z },
        { Bindings.TaikoOuterRight, Keys.V },
        { Bindings.FruitsLeft, Keys.Left },
        { Bindings.FruitsRight, Keys.Right },
        { Bindings.FruitsDash, Keys.LeftShift },
        { Bindings.KeySpecial, Keys.LeftShift },
        { Bindings.Key1, Keys.A },
        { Bindings.Key2, Keys.S },
        { Bindings.Key3, Keys.D },
        { Bindings.Key4, Keys.F },
        { Bindings.Key5, Keys.Space },
        { Bindings.Key6, Keys.J },
        { Bindings.Key7, Keys.K },
        { Bindings.Key8, Keys.L },
        { Bindings.Key9, Keys.OemSemicolon },
        { Bindings.Easy, Keys.Q },
        { Bindings.NoFail, Keys.W },
        { Bindings.HalfTime, Keys.E },
        { Bindings.HardRock, Keys.A },
        { Bindings.SuddenDeath, Keys.S },
        { Bindings.DoubleTime, Keys.D },
        { Bindings.Hidden, Keys.F },
        { Bindings.Flashlight, Keys.G },
        { Bindings.Relax, Keys.Z },
        { Bindings.Autopilot, Keys.X },
        { Bindings.SpunOut, Keys.C },
        { Bindings.Auto, Keys.V },
        { Bindings.NoVideo, Keys.B },
        { Bindings.SelectTool, Keys.D1 },
        { Bindings.NormalTool, Keys.D2 },
        { Bindings.SliderTool, Keys.D3 },
        { Bindings.SpinnerTool, Keys.D4 },
        { Bindings.NewComboToggle, Keys.Q },
        { Bindings.WhistleToggle, Keys.W },
        { Bindings.FinishToggle, Keys.E },
        { Bindings.ClapToggle, Keys.R },
        { Bindings.GridSnapToggle, Keys.T },
        { Bindings.DistSnapToggle, Keys.Y },
        { Bindings.NoteLockToggle, Keys.L },
        { Bindings.NudgeLeft, Keys.J },
        { Bindings.NudgeRight, Keys.K },
    };

    private static readonly Dictionary<Bindings, Keys> keys = new Dictionary<Bindings, Keys>();
    private static int loadedVersion = -1;

    internal static Keys GetKey(Bindings binding)
    {
        EnsureLoaded();
        Keys key;
        return keys.TryGetValue(binding, out key) ? key : Keys.None;
    }

    /// <summary>
    /// Binds the key and keeps it in the configuration. Other bindings of the same key stay.
    /// </summary>
    internal static void Bind(Bindings binding, Keys key)
    {
        EnsureLoaded();
        keys[binding] = key;
        ConfigManager.File.Set("Key" + binding, key.ToString());
    }

    /// <summary>
    /// The first binding of the target that the key is bound to, or None. Universal holds the
    /// in-game keys (first) and the keys of the play modes.
    /// </summary>
    internal static Bindings GetBinding(Keys key, BindingTarget target)
    {
        if (key == Keys.None)
            return Bindings.None;
        EnsureLoaded();
        for (Bindings b = Bindings.None + 1; b <= Bindings.NudgeRight; b++)
        {
            Keys bound;
            if (TargetOf(b) == target && keys.TryGetValue(b, out bound) && bound == key)
                return b;
        }
        return Bindings.None;
    }

    internal static Bindings GetBindingForKey(Keys key)
    {
        return GetBinding(key, BindingTarget.Universal);
    }

    /// <summary>
    /// The name of the binding's key as the player reads it.
    /// </summary>
    internal static string GetBindingKeyName(Bindings binding)
    {
        return GetKeyName(GetKey(binding));
    }

    /// <summary>
    /// The name of a key as the player reads it: "Z", "1", "Space", "Left Shift".
    /// </summary>
    internal static string GetKeyName(Keys key)
    {
        if (key >= Keys.D0 && key <= Keys.D9)
            return ((int)(key - Keys.D0)).ToString();
        switch (key)
        {
            case Keys.None: return "";
            case Keys.OemSemicolon: return ";";
            case Keys.OemPlus: return "=";
            case Keys.OemComma: return ",";
            case Keys.OemMinus: return "-";
            case Keys.OemPeriod: return ".";
            case Keys.OemQuestion: return "/";
            case Keys.OemTilde: return "`";
            case Keys.OemOpenBrackets: return "[";
            case Keys.OemCloseBrackets: return "]";
            case Keys.OemPipe: return "\\";
            case Keys.OemQuotes: return "'";
        }
        // "LeftShift" becomes "Left Shift".
        string name = key.ToString();
        System.Text.StringBuilder spaced = new System.Text.StringBuilder(name.Length + 4);
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]) && char.IsLower(name[i - 1]))
                spaced.Append(' ');
            spaced.Append(name[i]);
        }
        return spaced.ToString();
    }

    private static BindingTarget TargetOf(Bindings binding)
    {
        if (binding > Bindings.EditorSection)
            return BindingTarget.Editor;
        if (binding > Bindings.ModSelectSection)
            return BindingTarget.ModSelect;
        return BindingTarget.Universal;
    }

    /// <summary>
    /// Reads the bindings from the configuration again after each load of it.
    /// </summary>
    private static void EnsureLoaded()
    {
        if (loadedVersion == ConfigManager.Version)
            return;
        loadedVersion = ConfigManager.Version;
        keys.Clear();
        foreach (KeyValuePair<Bindings, Keys> pair in defaults)
        {
            Keys key = pair.Value;
            string stored = ConfigManager.File.Get("Key" + pair.Key);
            if (stored != null)
            {
                try
                {
                    key = (Keys)System.Enum.Parse(typeof(Keys), stored, true);
                }
                catch (System.ArgumentException)
                {
                    // An unknown key name leaves the default.
                }
            }
            keys[pair.Key] = key;
        }
    }
}
