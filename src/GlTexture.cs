using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.OpenGl;

/// <summary>
/// An OpenGL texture of a given size whose texture name is set once it has been filled.
/// </summary>
internal class GlTexture : IDisposable
{
    internal readonly int Width;

    internal readonly int Height;

    /// <summary>
    /// The OpenGL texture name, 0 until SetId.
    /// </summary>
    internal int TextureId;

    private bool disposed;

    internal GlTexture(int width, int height)
    {
        Width = width;
        Height = height;
    }

    internal void SetId(int id)
    {
        TextureId = id;
    }

    internal bool IsValid
    {
        get { return !disposed && TextureId > 0; }
    }

    /// <summary>
    /// The smallest power of two not below value: 100 gives 128, 128 stays 128.
    /// </summary>
    internal static int NextPowerOfTwo(int value)
    {
        int result = 1;
        while (result < value)
        {
            result <<= 1;
        }
        return result;
    }

    /// <summary>
    /// Draws the source part of the texture as a quad: origin is the pivot in texels, which lands
    /// on position; scale and rotation turn the quad around it.
    /// </summary>
    internal void Draw(Vector2 position, Vector2 origin, Color colour, Vector2 scale, float rotation, Rectangle? source, SpriteEffects effects)
    {
        if (!IsValid)
        {
            return;
        }

        Rectangle part = source ?? new Rectangle(0, 0, Width, Height);

        // GL_TEXTURE_2D addresses texels in 0..1 of the power-of-two size the texture was made
        // with; a rectangle texture addresses them in texels.
        float texelWidth = GlConstants.TextureTarget == 3553u ? NextPowerOfTwo(Width) : 1;
        float texelHeight = GlConstants.TextureTarget == 3553u ? NextPowerOfTwo(Height) : 1;
        float left = part.X / texelWidth;
        float right = (part.X + part.Width) / texelWidth;
        float top = part.Y / texelHeight;
        float bottom = (part.Y + part.Height) / texelHeight;

        if ((effects & SpriteEffects.FlipHorizontally) != 0)
        {
            float swap = left;
            left = right;
            right = swap;
        }

        if ((effects & SpriteEffects.FlipVertically) != 0)
        {
            float swap = top;
            top = bottom;
            bottom = swap;
        }

        float cos = (float)Math.Cos(rotation);
        float sin = (float)Math.Sin(rotation);
        float x0 = -origin.X * scale.X;
        float y0 = -origin.Y * scale.Y;
        float x1 = (part.Width - origin.X) * scale.X;
        float y1 = (part.Height - origin.Y) * scale.Y;

        Gl.glEnable(GlConstants.TextureTarget);
        Gl.glBindTexture(GlConstants.TextureTarget, TextureId);
        Gl.glColor4ub(colour.R, colour.G, colour.B, colour.A);
        Gl.glBegin(7u);
        Gl.glTexCoord2f(left, top);
        Gl.glVertex2f(position.X + x0 * cos - y0 * sin, position.Y + x0 * sin + y0 * cos);
        Gl.glTexCoord2f(right, top);
        Gl.glVertex2f(position.X + x1 * cos - y0 * sin, position.Y + x1 * sin + y0 * cos);
        Gl.glTexCoord2f(right, bottom);
        Gl.glVertex2f(position.X + x1 * cos - y1 * sin, position.Y + x1 * sin + y1 * cos);
        Gl.glTexCoord2f(left, bottom);
        Gl.glVertex2f(position.X + x0 * cos - y1 * sin, position.Y + x0 * sin + y1 * cos);
        Gl.glEnd();
        Gl.glDisable(GlConstants.TextureTarget);
    }

    public void Dispose()
    {
        disposed = true;
    }
}
