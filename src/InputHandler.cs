/// <summary>
/// A further source of input, added to InputState.Handlers; each one is updated once a frame,
/// after the mouse and the keyboard have been read.
/// </summary>
internal abstract class InputHandler
{
    internal abstract void Update();
}
