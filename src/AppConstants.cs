/// <summary>
/// Fixed names and values of the game: its files, the web root of the configured server, the
/// version shown, and the tips the menu shows in turn.
/// </summary>
internal static class AppConstants
{
    internal const string ConfigFile = "game.cfg";

    /// <summary>
    /// The beatmap cache version from which the cache holds the titles in Unicode too.
    /// </summary>
    internal const int PrimaryLimit = 20121003;

    /// <summary>
    /// The web server of the configured server, whose port is the game server's plus one, with a
    /// closing slash.
    /// </summary>
    internal static string RootDirectory
    {
        get { return AltRootDirectory + "/"; }
    }

    /// <summary>
    /// The same web server without the closing slash, for paths that start with one.
    /// </summary>
    internal static string AltRootDirectory
    {
        get { return "http://" + ConfigManager.ServerAddress + ":" + (ConfigManager.ServerPort + 1); }
    }

    internal static string VersionTag
    {
        get { return GameHost.GetOsuVersion(false); }
    }

    internal static readonly string[] SectionNames =
    {
        "You can rebind every key in the options.",
        "The offset wizard in the options helps when the hits feel early or late.",
        "Scroll the mouse wheel anywhere to change the volume.",
        "Press F8 to show or hide the chat.",
        "Drop a skin folder into Skins to use it.",
    };
}
