using System;
using System.Drawing;

/// <summary>
/// Images that the Windows Forms parts draw.
/// </summary>
internal static class ImageResources
{
    private static Bitmap panelCorners;

    /// <summary>
    /// The corners of a beveled panel: one 4x4 tile per corner in the four quadrants of an 8x8
    /// image. Each tile repeats the panel's three outlines and fill, with the outermost pixel left
    /// transparent, which rounds the corner.
    /// </summary>
    internal static Bitmap hjm
    {
        get
        {
            if (panelCorners == null)
            {
                Color[] rings =
                {
                    Color.FromArgb(128, 255, 255, 255),
                    Color.FromArgb(191, 0, 0, 0),
                    Color.FromArgb(223, 255, 255, 255),
                    Color.FromArgb(191, 255, 255, 255)
                };
                Bitmap corners = new Bitmap(8, 8);
                for (int x = 0; x < 8; x++)
                    for (int y = 0; y < 8; y++)
                    {
                        // Distance from the outer edges of this pixel's tile.
                        int dx = x < 4 ? x : 7 - x;
                        int dy = y < 4 ? y : 7 - y;
                        corners.SetPixel(x, y, dx == 0 && dy == 0 ? Color.Transparent : rings[Math.Min(dx, dy)]);
                    }
                panelCorners = corners;
            }
            return panelCorners;
        }
    }
    private static Bitmap pointIcon;
    private static Bitmap inheritedPointIcon;
    private static Bitmap addIcon;
    private static Bitmap removeIcon;

    /// <summary>
    /// The timing dialog's row icon for a timing point that sets the tempo: a red dot, as the
    /// timeline draws those points in red.
    /// </summary>
    internal static Bitmap PointIcon
    {
        get { return pointIcon ?? (pointIcon = Dot(Color.FromArgb(200, 40, 40))); }
    }

    /// <summary>
    /// The row icon for an inherited point, which only changes the slider velocity: a green dot.
    /// </summary>
    internal static Bitmap InheritedPointIcon
    {
        get { return inheritedPointIcon ?? (inheritedPointIcon = Dot(Color.FromArgb(90, 170, 20))); }
    }

    /// <summary>
    /// The timing dialog's add button: a plus.
    /// </summary>
    internal static Bitmap hji
    {
        get { return addIcon ?? (addIcon = Sign(true)); }
    }

    /// <summary>
    /// The timing dialog's remove button: a minus.
    /// </summary>
    internal static Bitmap dJhoIVxeTyALRolDsvZlxGU
    {
        get { return removeIcon ?? (removeIcon = Sign(false)); }
    }

    private static Bitmap Dot(Color colour)
    {
        Bitmap image = new Bitmap(16, 16);
        using (Graphics graphics = Graphics.FromImage(image))
        {
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(colour))
                graphics.FillEllipse(brush, 3, 3, 10, 10);
            graphics.DrawEllipse(Pens.Black, 3, 3, 10, 10);
        }
        return image;
    }

    private static Bitmap Sign(bool plus)
    {
        Bitmap image = new Bitmap(16, 16);
        using (Graphics graphics = Graphics.FromImage(image))
        {
            graphics.FillRectangle(Brushes.Black, 3, 7, 10, 2);
            if (plus)
                graphics.FillRectangle(Brushes.Black, 7, 3, 2, 10);
        }
        return image;
    }
}
