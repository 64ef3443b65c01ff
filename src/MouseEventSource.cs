using System;
using Microsoft.Xna.Framework;

/// <summary>
/// The mouse wheel and drag events of InputManager, for a component that subscribes to them
/// through its own instance.
/// </summary>
internal class MouseEventSource
{
    internal event EventHandler WheelUp;
    internal event EventHandler WheelDown;
    internal event EventHandler Dragged;
    internal event EventHandler DragReleased;

    internal MouseEventSource()
    {
        InputManager.OnWheelUp += (sender, e) => Raise(WheelUp, e);
        InputManager.OnWheelDown += (sender, e) => Raise(WheelDown, e);
        InputManager.OnDrag += (sender, e) => Raise(Dragged, e);
        InputManager.OnEndDrag += (sender, e) => Raise(DragReleased, e);
    }

    /// <summary>
    /// Set by a wheel handler that used the wheel, so that later handlers leave it alone.
    /// </summary>
    internal bool Handled
    {
        get { return InputManager.WheelHandled; }
        set { InputManager.WheelHandled = value; }
    }

    /// <summary>
    /// The cursor in window pixels; a vertical drag reads its Y.
    /// </summary>
    internal Vector2 MouseY
    {
        get { return InputManager.CursorPosition; }
    }

    private void Raise(EventHandler handler, EventArgs e)
    {
        if (handler != null)
            handler(this, e);
    }
}
