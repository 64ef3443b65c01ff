/// <summary>
/// Masks listed words in chat text using a word list read from disk, or downloaded first when the
/// cached file is missing or more than seven days old. The static loaded and loading flags link the
/// steps: FilterText starts loading on first use and returns a Module1 string instead of filtering
/// while a download is pending. LoadWordList clears loading once the array is filled.
/// </summary>
internal static class WordFilter {
    private static bool loaded;
    private static bool loading;
    private static string[] words;
    private static int wordCount;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static string FilterText(string text)
    {
        if (!loaded)
        {
            EnsureLoaded();
        }
        // A fresh cached list is loaded synchronously by EnsureLoaded, so on that path loading is
        // already false here on the first call.
        if (loading)
        {
            return Module1.rx<string>(-1433199463);
        }
        for (int i = 0; i < wordCount; i++)
        {
            // Searching restarts from the beginning after each replacement until no
            // case-insensitive match remains. The Length check ends the loop at once for an empty
            // entry, whose IndexOf is 0.
            for (int index = text.IndexOf(words[i], System.StringComparison.OrdinalIgnoreCase); index >= 0 && words[i].Length > 0; index = text.IndexOf(words[i], System.StringComparison.OrdinalIgnoreCase))
            {
                // Replace is case-sensitive and swaps every copy of the exact matched text, so
                // other casings of the word are left for the next scan.
                text = text.Replace(text.Substring(index, words[i].Length), Module1.rw<string>(2137662473));
            }
        }
        return text;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void EnsureLoaded()
    {
        if (loading)
        {
            return;
        }
        loading = true;
        System.TimeSpan age;
        if (System.IO.File.Exists(Module1.rx<string>(1508086984)))
        {
            age = System.DateTime.Now - System.IO.File.GetLastWriteTime(Module1.sa<string>(1100761107));
            if (!(age.TotalDays > 7d))
            {
                LoadWordList();
                return;
            }
        }
        osu_common.Libraries.NetLib.FileNetRequest request = new osu_common.Libraries.NetLib.FileNetRequest(Module1.rx<string>(1508086984), AppConstants.RootDirectory + Module1.sa<string>(-658390314));
        request.onFinish += (fileName, error) => LoadWordList();
        osu_common.Libraries.NetLib.NetManager.AddRequest(request);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void LoadWordList()
    {
        if (!System.IO.File.Exists(Module1.rz<string>(-256640872)))
        {
            // With no list, the chat filter setting is turned off, and the empty array keeps
            // FilterText's loop from running.
            ConfigManager.ChatFilter = false;
            NotificationManager.ShowNotification(Module1.rz<string>(1984622071), Microsoft.Xna.Framework.Graphics.Color.Red, 5000);
            words = new string[0];
        }
        else
        {
            words = System.IO.File.ReadAllLines(Module1.ry<string>(436803423));
        }
        wordCount = words.Length;
        loaded = true;
        loading = false;
    }
}
