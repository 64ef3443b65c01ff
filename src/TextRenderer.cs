using System;
using System.Drawing;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// Measures text as the game draws it.
/// </summary>
internal static class TextRenderer
{
    /// <summary>
    /// The size in pixels of text drawn in a font of size pixels (fontFace, or the system's
    /// sans-serif font when null or unknown). Only the font's look (bold, italic, underline,
    /// border) changes the size; position, colours and alignment are taken for the drawing call's
    /// sake and change nothing here.
    /// </summary>
    internal static void MeasureText(string text, float size, Vector2 position, Color colour, bool bold, bool italic, bool underline, HorizontalAnchor alignment, bool shadow, out Vector2 measured, Color backgroundColour, Color borderColour, int borderWidth, bool measureOnly, string fontFace)
    {
        text = text ?? string.Empty;
        FontStyle style = FontStyle.Regular;
        if (bold)
            style |= FontStyle.Bold;
        if (italic)
            style |= FontStyle.Italic;
        if (underline)
            style |= FontStyle.Underline;

        try
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = CreateFont(fontFace, Math.Max(1f, size), style))
            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                SizeF measuredSize = graphics.MeasureString(text, font, PointF.Empty, format);
                measured = new Vector2(measuredSize.Width + borderWidth * 2, measuredSize.Height + borderWidth * 2);
            }
        }
        catch (Exception)
        {
            // Without a working font system, half the font size per character.
            measured = new Vector2(text.Length * size * 0.5f + borderWidth * 2, size + borderWidth * 2);
        }
    }

    private static Font CreateFont(string fontFace, float size, FontStyle style)
    {
        if (!string.IsNullOrEmpty(fontFace))
        {
            try
            {
                return new Font(fontFace, size, style, GraphicsUnit.Pixel);
            }
            catch (ArgumentException)
            {
            }
        }
        return new Font(FontFamily.GenericSansSerif, size, style, GraphicsUnit.Pixel);
    }
}
