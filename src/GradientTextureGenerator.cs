/*
 * Builds a 128x1 color ramp texture by drawing a horizontal strip of colored vertices into the
 * framebuffer and copying those pixels into a new texture. The override derives two shades from
 * the accent color. CreateTexture then picks an edge softness from BodyWidth.
 * RenderGradientTexture lays out the bands from left to right: transparent, shadow, border, and
 * four steps running from the Darken result to the Lighten result.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.OpenGl;

internal class GradientTextureGenerator : TrailRendererBase {
    private const int TextureWidth = 128;

    protected override GlTexture __nd4b62bc66e38d1c49caee52a(Color accentColor, Color borderColor) {
        Color end, mult;
        ComputeEdgeColors(accentColor, out end, out mult);
        return CreateTexture(borderColor, end, mult);
    }

    /// <summary>
    /// Alpha is forced to 180 before shading, so the accent's own alpha has no effect on either
    /// output.
    /// </summary>
    internal static void ComputeEdgeColors(Color baseColor, out Color innerColor, out Color outerColor) {
        Color bgColor = new Color(baseColor.R, baseColor.G, baseColor.B, (byte)180);
        innerColor = ColorMath.Lighten(bgColor, 0.5f);
        outerColor = ColorMath.Darken(bgColor, 0.1f);
    }

    private GlTexture RenderGradientTexture(Color shadowColor, Color borderColor, Color innerColor, Color outerColor, float feather) {
        Gl.glPushAttrib(8192u);
        Gl.glViewport(0, 0, 128, 1);
        Gl.glDisable(2929u);
        Gl.glDisable(3042u);
        Gl.glMatrixMode(5888u);
        Gl.glLoadIdentity();
        Gl.glMatrixMode(5889u);
        Gl.glLoadIdentity();
        Gl.glOrtho(0.0, 1.0, 1.0, -1.0, -1.0, 1.0);
        Gl.glClearColor(0.859f, 0.439f, 0.576f, 1f);
        Gl.glClear(16384u);
        Gl.glClearColor(0f, 0f, 0f, 0f);
        // Two in-between colors, at blend factors 1/3 and 2/3 between outer and inner, fill the
        // middle bands.
        Color color4 = ColorMath.Blend(outerColor, innerColor, 0.33333334f);
        Color color5 = ColorMath.Blend(outerColor, innerColor, 0.6666667f);
        float gradientStart = 0.1875f;
        float gradientEnd = 1f;
        // Band edges across the 0..1 width: with a start of 0.1875 and an end of 1, they fall at
        // 0.390625, 0.59375 and 0.796875.
        float quarter = MathHelper.Lerp(gradientStart, gradientEnd, 0.25f);
        float half = MathHelper.Lerp(gradientStart, gradientEnd, 0.5f);
        float threeQuarter = MathHelper.Lerp(gradientStart, gradientEnd, 0.75f);
        // Paired vertices hold a color flat between edges and interpolate across each ±feather
        // span. The shadow is a single vertex, so it ramps in from transparent at 0. The ends at
        // -0.5 and 1.5 reach past the 0..1 ortho range, so the whole width is covered.
        Gl.glBegin(3u);
        Gl.glColor4ub((byte)0, (byte)0, (byte)0, (byte)0);
        Gl.glVertex2f(-0.5f, 0f);
        Gl.glVertex2f(0f, 0f);
        Gl.glColor4ub(shadowColor.R, shadowColor.G, shadowColor.B, shadowColor.A);
        // 0.078125 is 10 of the 128 texels. With a feather of 0.025, the shadow peaks at 0.053125
        // and the border is solid from 0.103125 to 0.1625.
        Gl.glVertex2f(0.078125f - feather, 0f);
        Gl.glColor4ub(borderColor.R, borderColor.G, borderColor.B, borderColor.A);
        Gl.glVertex2f(0.078125f + feather, 0f);
        Gl.glVertex2f(gradientStart - feather, 0f);
        Gl.glColor4ub(outerColor.R, outerColor.G, outerColor.B, outerColor.A);
        Gl.glVertex2f(gradientStart + feather, 0f);
        Gl.glVertex2f(quarter - feather, 0f);
        Gl.glColor4ub(color4.R, color4.G, color4.B, color4.A);
        Gl.glVertex2f(quarter + feather, 0f);
        Gl.glVertex2f(half - feather, 0f);
        Gl.glColor4ub(color5.R, color5.G, color5.B, color5.A);
        Gl.glVertex2f(half + feather, 0f);
        Gl.glVertex2f(threeQuarter - feather, 0f);
        Gl.glColor4ub(innerColor.R, innerColor.G, innerColor.B, innerColor.A);
        Gl.glVertex2f(threeQuarter + feather, 0f);
        Gl.glVertex2f(1.5f, 0f);
        Gl.glEnd();
        GlTexture texture = new GlTexture(128, 1);
        int[] textureIds = new int[1];
        Gl.glGenTextures(1, textureIds);
        Gl.glEnable(GlConstants.TextureTarget);
        Gl.glBindTexture(GlConstants.TextureTarget, textureIds[0]);
        Gl.glTexParameteri(GlConstants.TextureTarget, 10241u, 9729);
        Gl.glTexParameteri(GlConstants.TextureTarget, 10240u, 9729);
        // Copies the 128x1 pixels just drawn at the framebuffer origin into the new texture; the
        // framebuffer only serves as a scratch surface.
        Gl.glCopyTexImage2D(GlConstants.TextureTarget, 0, 6408u, 0, 0, 128, 1, 0);
        Gl.glDisable(GlConstants.TextureTarget);
        texture.SetId(textureIds[0]);
        Gl.glPopAttrib();
        // glPushAttrib never saves the matrix stacks, so the matrices loaded above are handed back
        // to GlConstants.SetupViewport. The scratch pixels are then cleared with the transparent
        // clear color set earlier.
        GlConstants.SetupViewport(false);
        Gl.glClear(16384u);
        return texture;
    }

    private GlTexture CreateTexture(Color borderColor, Color innerColor, Color outerColor) {
        // Feather is 0.5 divided by BodyWidth, clamped to 0.01171875..0.0625, which is 1.5 to 8
        // texels of 128. BodyWidth 20 gives 0.025, 4 gives 0.125 clamped to 0.0625, and 100 gives
        // 0.005 raised to 0.01171875. A BodyWidth of 0 yields infinity, which clamps to 0.0625.
        float num = Math.Min(Math.Max(0.5f / BodyWidth, 0.01171875f), 0.0625f);
        Color shadowColor = new Color(0, 0, 0, 64);
        return RenderGradientTexture(shadowColor, borderColor, innerColor, outerColor, num);
    }

    /// <summary>
    /// Matches the 128x1 surface drawn and copied above.
    /// </summary>
    protected override System.Drawing.Size TextureSize => new System.Drawing.Size(128, 1);
}
