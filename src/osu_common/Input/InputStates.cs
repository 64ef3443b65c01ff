namespace osu_common.Input
{
    // HudOverlay.cs names these two types in using aliases and uses neither alias, so they carry
    // no members.

    /// <summary>
    /// A snapshot of the keyboard.
    /// </summary>
    internal struct KeyboardState
    {
    }

    /// <summary>
    /// A snapshot of the mouse.
    /// </summary>
    internal struct MouseState
    {
    }
}
