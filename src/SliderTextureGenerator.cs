/// <summary>
/// Renders a 128-by-1 colour ramp on the GPU for use as a border texture. CreateBorderTexture
/// derives two body colours from the base colour. BuildTexture picks a transition width from
/// BodyWidth and a translucent black shadow. RenderGradientTexture draws a 13-vertex line strip
/// across a one-pixel-high render target and returns the resolved texture. Across x the ramp runs
/// from transparent to shadow, then border, then four body bands from the outer to the inner
/// colour.
/// </summary>
internal class SliderTextureGenerator : TextureGeneratorBase {
    /// <summary>
    /// Texels across the ramp; vertex x positions are fractions of this width, so 0.078125 is texel
    /// 10 and 0.1875 is texel 24.
    /// </summary>
    private const int TextureWidth = 128;

    protected override Microsoft.Xna.Framework.Graphics.Texture2D CreateBorderTexture(Microsoft.Xna.Framework.Graphics.Color baseColor, Microsoft.Xna.Framework.Graphics.Color borderColor) {
        Microsoft.Xna.Framework.Graphics.Color color;
        Microsoft.Xna.Framework.Graphics.Color color2;
        // color receives the lightened inner colour and color2 the darkened outer one, which is
        // the order BuildTexture expects after borderColor.
        ComputeEdgeColors(baseColor, out color, out color2);
        return this.BuildTexture(borderColor, color, color2);
    }

    /// <summary>
    /// Both results start from baseColor's RGB with alpha fixed at 180, so the alpha of baseColor
    /// never reaches the ramp; the border colour is not touched here.
    /// </summary>
    internal static void ComputeEdgeColors(Microsoft.Xna.Framework.Graphics.Color baseColor, out Microsoft.Xna.Framework.Graphics.Color innerColor, out Microsoft.Xna.Framework.Graphics.Color outerColor) {
        Microsoft.Xna.Framework.Graphics.Color c = new Microsoft.Xna.Framework.Graphics.Color(baseColor.R, baseColor.G, baseColor.B, 180);
        innerColor = ColorMath.Lighten(c, 0.5f);
        outerColor = ColorMath.Darken(c, 0.1f);
    }

    /// <summary>
    /// blur is half the width of each colour change: every boundary gets a vertex at boundary -
    /// blur with the old colour and one at boundary + blur with the new, and the line interpolates
    /// between them. With blur 0.025 the border-to-outer step at 0.1875 spans 0.1625 to 0.2125,
    /// about 6.4 texels.
    /// </summary>
    private Microsoft.Xna.Framework.Graphics.Texture2D RenderGradientTexture(Microsoft.Xna.Framework.Graphics.Color shadowColor, Microsoft.Xna.Framework.Graphics.Color borderColor, Microsoft.Xna.Framework.Graphics.Color innerColor, Microsoft.Xna.Framework.Graphics.Color outerColor, float blur) {
        Microsoft.Xna.Framework.Graphics.RenderTarget2D renderTarget2D = new Microsoft.Xna.Framework.Graphics.RenderTarget2D(this.Device, TextureWidth, 1, 1, Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color);
        Microsoft.Xna.Framework.Graphics.VertexPositionColor[] array = new Microsoft.Xna.Framework.Graphics.VertexPositionColor[13];
        // Stops one third and two thirds of the way from outer to inner, giving four flat body
        // bands: outer, color, color2, inner.
        Microsoft.Xna.Framework.Graphics.Color color = ColorMath.Blend(outerColor, innerColor, 0.333333343f);
        Microsoft.Xna.Framework.Graphics.Color color2 = ColorMath.Blend(outerColor, innerColor, 0.666666687f);
        // The body runs from 0.1875 to 1, and the Lerp stops split it into quarters at 0.390625,
        // 0.59375 and 0.796875, which are texels 50, 76 and 102.
        float num = 0.1875f;
        float num2 = 1f;
        float value = Microsoft.Xna.Framework.MathHelper.Lerp(num, num2, 0.25f);
        float value2 = Microsoft.Xna.Framework.MathHelper.Lerp(num, num2, 0.5f);
        float value3 = Microsoft.Xna.Framework.MathHelper.Lerp(num, num2, 0.75f);
        // From -0.5 to 0 the strip lies left of the projected range; from 0 to the shadow stop it
        // fades from transparent black into shadowColor.
        array[0] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(-0.5f, 0f, 0f), Microsoft.Xna.Framework.Graphics.Color.TransparentBlack);
        array[1] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f), Microsoft.Xna.Framework.Graphics.Color.TransparentBlack);
        array[2] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(0.078125f - blur, 0f, 0f), shadowColor);
        array[3] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(0.078125f + blur, 0f, 0f), borderColor);
        array[4] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(num - blur, 0f, 0f), borderColor);
        array[5] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(num + blur, 0f, 0f), outerColor);
        array[6] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(value - blur, 0f, 0f), outerColor);
        array[7] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(value + blur, 0f, 0f), color);
        array[8] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(value2 - blur, 0f, 0f), color);
        array[9] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(value2 + blur, 0f, 0f), color2);
        array[10] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(value3 - blur, 0f, 0f), color2);
        array[11] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(value3 + blur, 0f, 0f), innerColor);
        // Reaching 1.5 keeps the inner colour flat from 0.796875 + blur past the right edge of the
        // target.
        array[12] = new Microsoft.Xna.Framework.Graphics.VertexPositionColor(new Microsoft.Xna.Framework.Vector3(1.5f, 0f, 0f), innerColor);
        // The current target is saved here and set back after the texture is read, so the caller
        // keeps drawing where it was.
        Microsoft.Xna.Framework.Graphics.RenderTarget2D renderTarget2D2 = (Microsoft.Xna.Framework.Graphics.RenderTarget2D)this.Device.GetRenderTarget(0);
        this.Device.SetRenderTarget(0, renderTarget2D);
        // With blending off, vertex colours are written to the target as they are, alpha included.
        this.Device.RenderState.AlphaBlendEnable = false;
        this.Device.RenderState.DepthBufferEnable = false;
        this.Device.RenderState.AlphaTestEnable = false;
        this.Device.RenderState.BlendFunction = Microsoft.Xna.Framework.Graphics.BlendFunction.Add;
        this.Device.RenderState.AlphaBlendOperation = Microsoft.Xna.Framework.Graphics.BlendFunction.Add;
        this.Device.VertexDeclaration = new Microsoft.Xna.Framework.Graphics.VertexDeclaration(this.Device, Microsoft.Xna.Framework.Graphics.VertexPositionColor.VertexElements);
        this.Device.Clear(Microsoft.Xna.Framework.Graphics.Color.PaleVioletRed);
        this.Effect.World = Microsoft.Xna.Framework.Matrix.Identity;
        // x from 0 to 1 maps onto the target's width; y runs from 1 to -1, so y 0 on every vertex
        // lands on the single row.
        this.Effect.Projection = Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0f, 1f, 1f, -1f, -1f, 1f);
        this.Effect.View = Microsoft.Xna.Framework.Matrix.Identity;
        this.Effect.TextureEnabled = false;
        this.Effect.Texture = null;
        this.Effect.VertexColorEnabled = true;
        this.Effect.Begin();
        this.Effect.CurrentTechnique.Passes[0].Begin();
        this.Device.DrawUserPrimitives<Microsoft.Xna.Framework.Graphics.VertexPositionColor>(Microsoft.Xna.Framework.Graphics.PrimitiveType.LineStrip, array, 0, 12);
        this.Effect.CurrentTechnique.Passes[0].End();
        this.Effect.End();
        // Resolves the drawn line into the target before GetTexture reads it and before the old
        // target is set back.
        this.Device.ResolveRenderTarget(0);
        Microsoft.Xna.Framework.Graphics.Texture2D texture = renderTarget2D.GetTexture();
        this.Device.SetRenderTarget(0, renderTarget2D2);
        return texture;
    }

    private Microsoft.Xna.Framework.Graphics.Texture2D BuildTexture(Microsoft.Xna.Framework.Graphics.Color borderColor, Microsoft.Xna.Framework.Graphics.Color innerColor, Microsoft.Xna.Framework.Graphics.Color outerColor) {
        // Ramp half-width is 0.5 / BodyWidth, clamped to
        // 0.01171875..0.0625, i.e. 1.5 to 8 texels of 128. A value of 20 gives 0.025, about 3.2
        // texels.
        float num = global::System.Math.Min(global::System.Math.Max(0.5f / this.BodyWidth, 0.0117187500f), 0.0625f);
        // Shadow colour, black at alpha 64, used at the stop just before the border.
        Microsoft.Xna.Framework.Graphics.Color black = new Microsoft.Xna.Framework.Graphics.Color(0, 0, 0, 64);
        return this.RenderGradientTexture(black, borderColor, innerColor, outerColor, num);
    }
}
