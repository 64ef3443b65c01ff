using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using osu.Configuration;
using osu.GameplayElements.HitObjects.Osu;
using osu_common;
using ImageFileFormat = Microsoft.Xna.Framework.Graphics.ImageFileFormat;

/// <summary>
/// The settings, kept in the configuration file (AppConstants.ConfigFile in the game's folder), a
/// text file of "Key = Value" lines. Load reads it at start and Save writes it on exit. Every
/// internal static field below is a setting, saved under its own name, with its initial value as
/// the default; [NonSerialized] marks the ones that live only while the game runs. Other lines of
/// the file, such as the key bindings, are kept as they are.
/// </summary>
internal static class ConfigManager
{
    /// <summary>
    /// The configuration file.
    /// </summary>
    internal static readonly ConfigFile File = new ConfigFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppConstants.ConfigFile));

    /// <summary>
    /// Counts the loads, so that readers that keep copies of values (KeyBindings) know to read
    /// again.
    /// </summary>
    [NonSerialized]
    internal static int Version;

    #region Account and server

    internal static string Username = "";
    internal static string PasswordHash = "";
    internal static string ServerAddress = "127.0.0.1";
    internal static int ServerPort = 13381;
    internal static string ServerName = "Local";
    internal static bool OnlineInputEnabled;
    internal static bool RichPresence;
    internal static bool ShareScoreStatus = true;

    #endregion

    #region Audio

    internal static int VolumeMaster = 80;
    internal static int VolumeMusic = 80;
    internal static int VolumeEffect = 80;

    /// <summary>
    /// Milliseconds added to the audio clock, as set by the offset wizard.
    /// </summary>
    internal static int Offset;

    #endregion

    #region Graphics

    internal static FrameLimiter FrameLimiter = FrameLimiter.Limit120;
    internal static FrameLimiter BenchmarkFrameLimiter = FrameLimiter.CompletelyUnlimited;
    internal static bool Fullscreen;
    internal static bool Widescreen;
    internal static bool BlurEnabled;
    internal static bool BlurExtra;
    internal static bool LowDetailMode;
    internal static bool ReducedEffects;
    internal static bool ShowStoryboard = true;
    internal static bool ShowBackgroundVideo = true;
    internal static bool ShowComboBursts = true;
    internal static bool ShowHitLighting = true;
    internal static bool VolumeControl = true;
    internal static bool DynamicVolume = true;
    internal static bool IntenseMilestones = true;
    internal static bool SnakingSliders = true;
    internal static bool FlameAtWindowBottom;
    internal static ImageFileFormat ScreenshotFormat = ImageFileFormat.Jpg;

    /// <summary>
    /// How much the background is dimmed during play, in percent.
    /// </summary>
    internal static int DimLevel = 30;

    internal static string Skin = "Default";
    internal static string Language = "en";
    internal static string StartupMode = "";

    internal static bool AskBeforeBenchmark = true;
    internal static bool SubmitBenchmarks;

    /// <summary>
    /// The limiter in effect: the benchmark's while the benchmark runs.
    /// </summary>
    internal static FrameLimiter CurrentFrameLimiter
    {
        get { return GameHost.BenchmarkMode ? BenchmarkFrameLimiter : FrameLimiter; }
    }

    internal static bool VSyncEnabled
    {
        get { return CurrentFrameLimiter == FrameLimiter.VSync || CurrentFrameLimiter == FrameLimiter.LowLatencyVSync; }
    }

    #endregion

    #region Interface

    internal static bool ShowFps;
    internal static bool ShowCombo = true;
    internal static bool ShowAccuracy = true;
    internal static bool ShowNetwork;
    internal static bool ShowCursor = true;
    internal static bool ShowScoreboard = true;
    internal static bool ShowKeyOverlay;
    internal static bool ShowWarnings = true;
    internal static bool ShowOverlayText = true;
    internal static bool ShowComments = true;
    internal static bool ShowSpectators = true;
    internal static bool HitPreview = true;
    internal static bool ShowPreview = true;
    internal static bool SkipIntro;
    internal static bool SaveReplays = true;
    internal static bool KeepTitleVisible;
    internal static HudOverlayMode ProgressDisplay = HudOverlayMode.Pie;
    internal static int TipIndex;

    /// <summary>
    /// The overall difficulty the combo pulse of play is scaled by.
    /// </summary>
    internal static double OverallDifficulty = 5;

    #endregion

    #region Input

    internal static double MouseSensitivity = 1;
    internal static bool LockCursor;
    internal static bool RawInput;
    internal static bool DisableMouseButtons;
    internal static bool DisableMouseWheel;
    internal static bool InputHelper;
    internal static BemaniKeyStyle KeyStyle = BemaniKeyStyle.Default;
    internal static int ManiaScrollSpeed = 10;

    #endregion

    #region Song select

    internal static bool ExpandedView;
    internal static string SearchQuery = "";
    internal static bool FirstFilterOption;
    internal static bool SecondFilterOption;
    internal static bool CacheEnabled;
    internal static bool HoverSelect;
    internal static bool KeyboardSnap = true;

    /// <summary>
    /// Set when the list was scrolled and its nodes need placing again.
    /// </summary>
    [NonSerialized]
    internal static bool ResortPending;

    #endregion

    #region Chat

    internal static bool ChatFilter;
    internal static bool ChatRemoveForeign;
    internal static bool AutoToggleChat = true;
    internal static bool LogPrivateMessages;
    internal static bool NotifyOnHighlight = true;
    internal static bool NotifyFriendChanges = true;
    internal static bool ShowSpamWarnings = true;
    internal static bool ShowSpectatorChat = true;
    internal static bool ShowBotChannel;
    internal static bool OverlayTintEnabled = true;
    internal static bool SecondaryTintEnabled = true;
    internal static bool PrimaryToggle = true;

    /// <summary>
    /// Shows the newest chat line at the bottom of the screen while the chat is closed.
    /// </summary>
    internal static bool ShowNowPlaying = true;
    internal static UserInfoField UserSortMode = UserInfoField.Name;
    internal static string HighlightWords = "";
    internal static string IgnoreWords = "";

    /// <summary>
    /// Space-separated lists: the open private channels, the muted channels, the open tabs.
    /// </summary>
    internal static string ChannelNames = "";
    internal static string ChannelOptions = "";
    internal static string TabNames = "";

    internal static string LastChannel = "";
    internal static string SavedChannels = "";
    internal static string StatusTemplate = "";

    #endregion

    #region Editor

    internal static int BeatSnapDivisor = 4;
    internal static double DistanceSpacing = 1;
    internal static bool DistanceSnap = true;
    internal static int EditorGridSize = 32;
    internal static int PlaybackRate = 100;
    internal static bool UndoDisabled;
    internal static CurveTypes CurveType = CurveTypes.Bezier;

    #endregion

    #region Unnamed

    // Settings that the code knows only by these names.
    internal static bool KoUGb2iJTXjqGbRkZxi1sN2hn6rxLyvafbMC_tN7aDCh;
    internal static bool PWo48zx7JDg7VUIJ_dK4HWUfvNrHzVhwdETso4gRoNIA;
    internal static bool hbt;
    internal static bool hch;
    internal static bool hcl;
    internal static bool hcv;
    internal static bool hdg;
    internal static bool hdj;
    internal static bool hdl;

    /// <summary>
    /// A play mode to filter by, or -1 for all.
    /// </summary>
    internal static int hdh = -1;

    #endregion

    private static IEnumerable<FieldInfo> Settings
    {
        get
        {
            foreach (FieldInfo setting in typeof(ConfigManager).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (!setting.IsPrivate && !setting.IsInitOnly && !setting.IsNotSerialized)
                    yield return setting;
            }
        }
    }

    /// <summary>
    /// Reads the configuration file; settings it does not hold keep their defaults. GameHost calls
    /// it at start.
    /// </summary>
    internal static void Load()
    {
        File.Read();
        foreach (FieldInfo setting in Settings)
        {
            string text = File.Get(setting.Name);
            object value = text == null ? null : Parse(text, setting.FieldType);
            if (value != null)
                setting.SetValue(null, value);
        }
        Version++;
    }

    /// <summary>
    /// Writes every setting to the configuration file. GameHost calls it on exit.
    /// </summary>
    internal static void Save()
    {
        foreach (FieldInfo setting in Settings)
            File.Set(setting.Name, Format(setting.GetValue(null)));
        try
        {
            File.Write();
        }
        catch (Exception e)
        {
            Logger.Log("The configuration could not be written: " + e.Message);
        }
    }

    private static object Parse(string text, Type type)
    {
        try
        {
            if (type == typeof(string))
                return text;
            if (type == typeof(bool))
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            if (type == typeof(int))
                return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(double))
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
        }
        catch (Exception)
        {
            // A value that does not parse leaves the default.
        }
        return null;
    }

    private static string Format(object value)
    {
        if (value is bool)
            return (bool)value ? "1" : "0";
        if (value is double)
            return ((double)value).ToString(CultureInfo.InvariantCulture);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
