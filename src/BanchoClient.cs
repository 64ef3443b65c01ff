/// <summary>
/// The online client.
/// </summary>
internal static partial class BanchoClient
{
    /// <summary>
    /// Closes the splash window once the game is up (and on every way out of it).
    /// </summary>
    internal static void CloseSplash()
    {
        MainForm splash = MainForm.Instance;
        if (splash != null)
            splash.CloseFromAnyThread();
    }
}
