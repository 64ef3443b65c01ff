/// <summary>
/// Raw input reads the mouse device itself instead of the window's cursor. This build reads the
/// mouse through the window on every system, so raw input cannot be started.
/// </summary>
internal static class RawInputManager
{
    internal static bool IsRunning;

    /// <summary>
    /// Returns whether raw input runs now.
    /// </summary>
    internal static bool Start()
    {
        IsRunning = false;
        return IsRunning;
    }

    internal static void Stop()
    {
        IsRunning = false;
    }
}
