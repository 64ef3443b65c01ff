using System.Windows.Forms;
using Microsoft.Xna.Framework;

/// <summary>
/// The pointer's shape over the game's window, and where the game has moved the cursor to.
/// </summary>
internal static class CursorManager
{
    /// <summary>
    /// The window position the game last moved the cursor to.
    /// </summary>
    internal static Vector2 Target;

    internal static void SetCursor(Cursor cursor)
    {
        Control window = Control.FromHandle(GameHost.Instance.Window.Handle);
        if (window != null && window.Cursor != cursor)
            window.Cursor = cursor;
    }

    internal static void ResetCursor()
    {
        SetCursor(Cursors.Default);
    }
}
