using System.IO;

/// <summary>
/// Settings of the runtime that must be known before the game starts (which platform it draws
/// with); kept in a file of their own beside the configuration.
/// </summary>
internal static class RuntimeInfo
{
    internal const string File = "runtime.cfg";

    private static string platform;

    /// <summary>
    /// "compatibility" after the user chose basic compatibility mode; empty otherwise.
    /// </summary>
    internal static string Platform
    {
        get
        {
            if (platform == null)
                Load();
            return platform;
        }
        set { platform = value; }
    }

    private static void Load()
    {
        platform = string.Empty;
        if (!System.IO.File.Exists(File))
            return;
        foreach (string line in System.IO.File.ReadAllLines(File))
        {
            int split = line.IndexOf('=');
            if (split > 0 && line.Substring(0, split).Trim() == "Platform")
                platform = line.Substring(split + 1).Trim();
        }
    }

    internal static void Save()
    {
        System.IO.File.WriteAllText(File, "Platform = " + Platform + "\n");
    }
}
