using System;

/// <summary>
/// The mouse and playback events that screens listen to, over InputManager's own: a press
/// (MouseDown), a release (MouseUp), a press and release without a drag between (Click), a drag,
/// the wheel, the end of playback and a request to leave the current screen.
/// </summary>
internal static class GameEvents
{
    internal static event EventHandler Click;
    internal static event EventHandler MouseDown;
    internal static event EventHandler MouseUp;
    internal static event EventHandler Drag;
    internal static event EventHandler WheelUp;
    internal static event EventHandler WheelDown;
    internal static event EventHandler PlaybackStopped;
    internal static event EventHandler ExitRequested;

    /// <summary>
    /// Set between a press and its release, so that a release whose press happened before the
    /// last Reset gives no click.
    /// </summary>
    private static bool pressed;

    static GameEvents()
    {
        InputManager.OnClick += delegate
        {
            pressed = true;
            Raise(MouseDown);
        };
        InputManager.OnClickUp += delegate
        {
            bool click = pressed && !InputManager.IsDragging;
            pressed = false;
            Raise(MouseUp);
            if (click)
                Raise(Click);
        };
        InputManager.OnDrag += delegate { Raise(Drag); };
        InputManager.OnWheelUp += delegate { Raise(WheelUp); };
        InputManager.OnWheelDown += delegate { Raise(WheelDown); };
    }

    /// <summary>
    /// Forgets a press in progress, as when the screen that saw it goes away.
    /// </summary>
    internal static void Reset()
    {
        pressed = false;
    }

    internal static void OnPlaybackStopped()
    {
        Raise(PlaybackStopped);
    }

    internal static void OnExitRequested()
    {
        Raise(ExitRequested);
    }

    private static void Raise(EventHandler handler)
    {
        if (handler != null)
            handler(null, EventArgs.Empty);
    }
}
