/// <summary>
/// The experimental online input: while the setting is on, it keeps the size of the area that
/// input is mapped to in step with the window, and it leaves the handler list once the setting is
/// turned off.
/// </summary>
internal class OnlineInputHandler : InputHandler
{
    internal int Width;
    internal int Height;

    internal OnlineInputHandler()
    {
        Reset();
    }

    /// <summary>
    /// Takes the window's current size, after a change of resolution.
    /// </summary>
    internal void Reset()
    {
        Width = GameHost.WindowWidth;
        Height = GameHost.WindowHeight;
    }

    internal override void Update()
    {
        if (!ConfigManager.OnlineInputEnabled)
            InputState.Handlers.Remove(this);
    }
}
