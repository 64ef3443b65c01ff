using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The display the game's window is on.
/// </summary>
internal static class Display
{
    /// <summary>
    /// The dots per inch of the display under the given window: 96 at the usual scale. vertical
    /// picks the vertical resolution instead of the horizontal one.
    /// </summary>
    internal static float GetDpi(Control window, bool vertical)
    {
        if (window == null || window.IsDisposed)
            return 96f;
        using (Graphics graphics = window.CreateGraphics())
            return vertical ? graphics.DpiY : graphics.DpiX;
    }
}
