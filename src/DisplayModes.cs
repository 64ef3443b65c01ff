using System.Collections.Generic;
using System.Windows.Forms;
using Size = System.Drawing.Size;

/// <summary>
/// The display's resolutions that full screen can use.
/// </summary>
internal static class DisplayModes
{
    private static readonly Size[] CommonSizes =
    {
        new Size(640, 480), new Size(800, 600), new Size(1024, 600), new Size(1024, 768),
        new Size(1152, 864), new Size(1280, 720), new Size(1280, 768), new Size(1280, 800),
        new Size(1280, 960), new Size(1280, 1024), new Size(1366, 768), new Size(1400, 1050),
        new Size(1440, 900), new Size(1600, 900), new Size(1600, 1200), new Size(1680, 1050),
        new Size(1920, 1080), new Size(1920, 1200), new Size(2560, 1440), new Size(2560, 1600)
    };

    /// <summary>
    /// The usual resolutions up to the primary screen's size, and that size itself, smallest
    /// first.
    /// </summary>
    internal static List<Size> GetSupportedResolutions()
    {
        Size screen = Screen.PrimaryScreen.Bounds.Size;
        List<Size> sizes = new List<Size>();
        foreach (Size size in CommonSizes)
        {
            if (size.Width <= screen.Width && size.Height <= screen.Height)
                sizes.Add(size);
        }
        if (!sizes.Contains(screen))
            sizes.Add(screen);
        sizes.Sort((a, b) => a.Width != b.Width ? a.Width.CompareTo(b.Width) : a.Height.CompareTo(b.Height));
        return sizes;
    }
}
