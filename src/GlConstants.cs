using System;
using osu.Graphics.OpenGl;

/// <summary>
/// OpenGL settings shared by everything that draws through OpenGL: the texture target and the
/// area that the projection maps onto the viewport.
/// </summary>
internal static class GlConstants
{
    /// <summary>
    /// GL_TEXTURE_2D (3553), whose textures are made in power-of-two sizes.
    /// </summary>
    internal static uint TextureTarget = 3553u;

    /// <summary>
    /// The projected area: X is the left edge, Width the right edge, Y the top edge and Y + Height
    /// the bottom edge. A negative Height turns the picture upside down.
    /// </summary>
    internal static System.Drawing.Rectangle Viewport;

    /// <summary>
    /// Sets the viewport to the size of Viewport at the window's corner and projects Viewport onto
    /// it; with clear, the colour and depth buffers are cleared as well.
    /// </summary>
    internal static void SetupViewport(bool clear)
    {
        if (Viewport.IsEmpty)
        {
            Viewport = new System.Drawing.Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight);
        }

        Gl.glViewport(0, 0, Math.Abs(Viewport.Width - Viewport.X), Math.Abs(Viewport.Height));
        Gl.glMatrixMode(5889u);
        Gl.glLoadIdentity();
        Gl.glOrtho(Viewport.X, Viewport.Width, Viewport.Y + Viewport.Height, Viewport.Y, -1.0, 1.0);
        Gl.glMatrixMode(5888u);
        Gl.glLoadIdentity();

        if (clear)
        {
            Gl.glClear(16640u);
        }
    }

    /// <summary>
    /// Goes back to projecting the whole window.
    /// </summary>
    internal static void RestoreViewport()
    {
        Viewport = new System.Drawing.Rectangle(0, 0, GameHost.WindowWidth, GameHost.WindowHeight);
        SetupViewport(false);
    }
}
