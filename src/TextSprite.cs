using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Graphics.Color;

/// <summary>
/// A sprite showing text in a system font, drawn into a texture of its own whenever the text or
/// its look changed (hasTextChanged). Sizes given to it (TextSize, TextBounds) are in design
/// units; the texture has 1.6 pixels to the unit, so that drawn at a skin texture's scale the text
/// is TextSize units high.
/// </summary>
internal class TextSprite : AnimatedSprite2
{
    /// <summary>
    /// Texture pixels per design unit: the inverse of the 0.625 that skin textures are drawn at.
    /// </summary>
    private const float PixelsPerUnit = 1.6f;

    internal float TextSize;

    /// <summary>
    /// The font family; null for the system's sans-serif font.
    /// </summary>
    internal string FontFace;

    internal bool TextBold;

    internal bool TextShadow;

    /// <summary>
    /// Draws a dark outline around the letters.
    /// </summary>
    internal bool TextBorder;

    internal Color TextColour = Color.White;

    internal Color HighlightColour = Color.White;

    /// <summary>
    /// Highlighted text (also Mode 1) is drawn in HighlightColour.
    /// </summary>
    internal bool Highlighted;

    internal int Mode;

    /// <summary>
    /// Fills the box behind the text with BackgroundColour even when it is fully transparent
    /// elsewhere; a background with any alpha is drawn anyway.
    /// </summary>
    internal bool DrawBackground;

    internal Color BackgroundColour = Color.TransparentBlack;

    /// <summary>
    /// The background while Mode is 1 (hovered), when it has any alpha.
    /// </summary>
    internal Color HoverColour = Color.TransparentBlack;

    /// <summary>
    /// Draws a soft shadow below the background box.
    /// </summary>
    internal bool BackgroundShadow;

    /// <summary>
    /// A frame of this many pixels around the box.
    /// </summary>
    internal int BorderWidth;

    internal Color BorderColour = Color.White;

    internal HorizontalAnchor TextAlignment = HorizontalAnchor.Left;

    /// <summary>
    /// The box the text is laid out in; 0 on an axis means as wide (or high) as the text.
    /// </summary>
    internal Vector2 TextBounds;

    /// <summary>
    /// Text wraps at the box's width; otherwise it stays on one line.
    /// </summary>
    internal bool Multiline = true;

    /// <summary>
    /// Text that does not fit the box is cut off at its edges.
    /// </summary>
    internal bool ClipToBounds = true;

    internal bool AlwaysRender = true;

    internal bool VisibleOnSongSelect = true;

    internal bool BypassLetterboxTransform;

    /// <summary>
    /// Set on the statistics texts of the play overlay.
    /// </summary>
    internal bool bwo;

    internal TextSprite(string text, float textSize, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(text, textSize, position, Vector2.Zero, depth, alwaysDraw, colour, true)
    {
    }

    internal TextSprite(string text, float textSize, Vector2 position, Vector2 bounds, float depth, bool alwaysDraw, Color colour, bool shadow)
        : base((SkinTexture)null, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, depth, alwaysDraw, colour)
    {
        Kind = LayerElementType.NativeText;
        TextSize = textSize;
        TextBounds = bounds;
        TextShadow = shadow;
        ownsTexture = true;
        Text = text;
        hasTextChanged = true;
    }

    /// <summary>
    /// Centres the text in its box.
    /// </summary>
    internal bool AlignCentre
    {
        get { return TextAlignment == HorizontalAnchor.Centre; }
        set { TextAlignment = value ? HorizontalAnchor.Centre : HorizontalAnchor.Left; }
    }

    /// <summary>
    /// Lets the text take the hover and clicks although nothing is drawn for it to be hit on.
    /// </summary>
    internal bool hey_i_get_a_free_click_here_cause_i_cant_draw
    {
        get { return isReversed; }
        set { isReversed = value; }
    }

    /// <summary>
    /// The text's texture, drawn again first when the text or its look changed.
    /// </summary>
    internal override SkinTexture Texture
    {
        get
        {
            if (hasTextChanged || Sprite == null)
            {
                Render();
            }
            return Sprite;
        }
        set { base.Texture = value; }
    }

    /// <summary>
    /// Draws the texture again on the next use.
    /// </summary>
    internal void RefreshTexture()
    {
        hasTextChanged = true;
    }

    /// <summary>
    /// The size of the text's box in design units.
    /// </summary>
    internal override Vector2 GetInitialOffset()
    {
        if (hasTextChanged || Sprite == null)
        {
            Render();
        }
        return layoutOffset / PixelsPerUnit;
    }

    /// <summary>
    /// The size of the text's box in window pixels.
    /// </summary>
    internal Vector2 MeasureText()
    {
        return GetInitialOffset() * GameHost.WindowRatio;
    }

    /// <summary>
    /// The size, in design units, of length characters of the text from start.
    /// </summary>
    internal Vector2 MeasureText(int start, int length)
    {
        string text = Text ?? "";
        start = Math.Max(0, Math.Min(start, text.Length));
        length = Math.Max(0, Math.Min(length, text.Length - start));
        try
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = CreateFont())
            using (StringFormat format = new StringFormat(StringFormat.GenericTypographic))
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                SizeF size = graphics.MeasureString(text.Substring(start, length), font, PointF.Empty, format);
                return new Vector2(size.Width, size.Height) / PixelsPerUnit;
            }
        }
        catch (Exception)
        {
            return new Vector2(length * TextSize * 0.5f, TextSize);
        }
    }

    private Font CreateFont()
    {
        FontStyle style = TextBold ? FontStyle.Bold : FontStyle.Regular;
        float size = Math.Max(1f, TextSize * PixelsPerUnit);
        if (!string.IsNullOrEmpty(FontFace))
        {
            try
            {
                return new Font(FontFace, size, style, GraphicsUnit.Pixel);
            }
            catch (ArgumentException)
            {
                // An unknown family falls back to the default one.
            }
        }
        return new Font(FontFamily.GenericSansSerif, size, style, GraphicsUnit.Pixel);
    }

    private static System.Drawing.Color ToDrawing(Color colour)
    {
        return System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
    }

    /// <summary>
    /// Lays the text out and draws it, with its background, frame, outline and shadow, into a new
    /// texture.
    /// </summary>
    private void Render()
    {
        hasTextChanged = false;
        string text = Text ?? "";
        SkinTexture texture;
        try
        {
            texture = RenderTexture(text);
        }
        catch (Exception)
        {
            // Without a usable font the text is an empty box, so drawing goes on.
            texture = new SkinTexture(new Microsoft.Xna.Framework.Graphics.Texture2D(SkinManager.Device, 1, 1));
        }
        texture.AssetName = text;

        if (Sprite != null && ownsTexture)
        {
            Sprite.Dispose();
        }
        Sprite = texture;
        UpdateTextureSize();
        layoutOffset = new Vector2(texture.Width, texture.Height);
    }

    private SkinTexture RenderTexture(string text)
    {
        using (Font font = CreateFont())
        using (StringFormat format = new StringFormat())
        {
            bool wraps = Multiline && TextBounds.X > 0;
            if (!wraps)
            {
                format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            format.Alignment = TextAlignment == HorizontalAnchor.Centre ? StringAlignment.Center : TextAlignment == HorizontalAnchor.Right ? StringAlignment.Far : StringAlignment.Near;

            SizeF measured;
            using (Bitmap probe = new Bitmap(1, 1))
            using (Graphics graphics = Graphics.FromImage(probe))
            {
                measured = wraps ? graphics.MeasureString(text, font, (int)(TextBounds.X * PixelsPerUnit), format) : graphics.MeasureString(text, font, PointF.Empty, format);
            }

            int padding = BorderWidth + (TextBorder || TextShadow ? 2 : 0);
            int width = TextBounds.X > 0 ? (int)Math.Ceiling(TextBounds.X * PixelsPerUnit) : (int)Math.Ceiling(measured.Width) + padding * 2;
            int height = TextBounds.Y > 0 ? (int)Math.Ceiling(TextBounds.Y * PixelsPerUnit) : (int)Math.Ceiling(measured.Height) + padding * 2;
            if (!ClipToBounds)
            {
                width = Math.Max(width, (int)Math.Ceiling(measured.Width) + padding * 2);
                height = Math.Max(height, (int)Math.Ceiling(measured.Height) + padding * 2);
            }
            width = Math.Max(1, width);
            height = Math.Max(1, height);

            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(System.Drawing.Color.Transparent);
                    graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;

                    if (BackgroundShadow)
                    {
                        using (SolidBrush shadow = new SolidBrush(System.Drawing.Color.FromArgb(80, 0, 0, 0)))
                        {
                            graphics.FillRectangle(shadow, 2, 2, width, height);
                        }
                    }
                    Color backgroundColour = Mode == 1 && HoverColour.A > 0 ? HoverColour : BackgroundColour;
                    if (DrawBackground || backgroundColour.A > 0)
                    {
                        using (SolidBrush background = new SolidBrush(ToDrawing(backgroundColour)))
                        {
                            graphics.FillRectangle(background, 0, 0, width, height);
                        }
                    }
                    if (BorderWidth > 0)
                    {
                        using (Pen frame = new Pen(ToDrawing(BorderColour), BorderWidth))
                        {
                            frame.Alignment = PenAlignment.Inset;
                            graphics.DrawRectangle(frame, 0, 0, width - 1, height - 1);
                        }
                    }

                    RectangleF box = new RectangleF(padding, padding, width - padding * 2, height - padding * 2);
                    if (TextBorder)
                    {
                        using (SolidBrush outline = new SolidBrush(System.Drawing.Color.FromArgb(160, 0, 0, 0)))
                        {
                            for (int x = -1; x <= 1; x++)
                            {
                                for (int y = -1; y <= 1; y++)
                                {
                                    if (x != 0 || y != 0)
                                    {
                                        graphics.DrawString(text, font, outline, new RectangleF(box.X + x, box.Y + y, box.Width, box.Height), format);
                                    }
                                }
                            }
                        }
                    }
                    else if (TextShadow)
                    {
                        using (SolidBrush shadow = new SolidBrush(System.Drawing.Color.FromArgb(128, 0, 0, 0)))
                        {
                            graphics.DrawString(text, font, shadow, new RectangleF(box.X + 1, box.Y + 1, box.Width, box.Height), format);
                        }
                    }

                    using (SolidBrush brush = new SolidBrush(ToDrawing(Highlighted || Mode == 1 ? HighlightColour : TextColour)))
                    {
                        graphics.DrawString(text, font, brush, box, format);
                    }
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    return SkinTexture.FromStream(stream, null);
                }
            }
        }
    }

    /// <summary>
    /// The copy has the same text and look, and shares no texture.
    /// </summary>
    public override AnimatedSprite2 Clone()
    {
        TextSprite clone = new TextSprite(Text, TextSize, InitialPosition, TextBounds, DrawDepth, isFlipped, Colour, TextShadow);
        clone.LayoutMode = LayoutMode;
        clone.Anchor = Anchor;
        clone.Origin = Origin;
        clone.Origin2 = Origin2;
        clone.Position = Position;
        clone.scaleValue = scaleValue;
        clone.Scale = Scale;
        clone.Opacity = Opacity;
        clone.FontFace = FontFace;
        clone.TextBold = TextBold;
        clone.TextBorder = TextBorder;
        clone.TextColour = TextColour;
        clone.HighlightColour = HighlightColour;
        clone.Highlighted = Highlighted;
        clone.Mode = Mode;
        clone.DrawBackground = DrawBackground;
        clone.BackgroundColour = BackgroundColour;
        clone.HoverColour = HoverColour;
        clone.BackgroundShadow = BackgroundShadow;
        clone.BorderWidth = BorderWidth;
        clone.BorderColour = BorderColour;
        clone.TextAlignment = TextAlignment;
        clone.Multiline = Multiline;
        clone.ClipToBounds = ClipToBounds;
        foreach (Transformation transformation in transformations)
        {
            if (!transformation.FromTrigger)
            {
                clone.transformations.Add(transformation.Clone());
            }
        }
        return clone;
    }
}
