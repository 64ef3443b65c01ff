/*
 * Fills a rectangle in window pixels by writing two triangles into one reused six-vertex array and
 * drawing them at once with a vertex-coloured effect. Each call sets the vertex declaration and
 * projection itself.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Draws filled rectangles in window pixels, one at a time.
/// </summary>
internal class QuadBatch
{
    private readonly GraphicsDevice device;
    private readonly BasicEffect effect;
    private readonly VertexDeclaration declaration;
    private readonly VertexPositionColor[] corners = new VertexPositionColor[6];

    internal QuadBatch(GraphicsDevice device)
    {
        this.device = device;
        effect = new BasicEffect(device, null);
        // Makes the triangles take the colour stored in each vertex.
        effect.VertexColorEnabled = true;
        declaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
    }

    /// <summary>
    /// Fills the rectangle between two opposite corners, as two triangles.
    /// </summary>
    internal void DrawQuad(Vector2 topLeft, Vector2 bottomRight, Color colour)
    {
        Vector3 a = new Vector3(topLeft.X, topLeft.Y, 0f);
        Vector3 b = new Vector3(bottomRight.X, topLeft.Y, 0f);
        Vector3 c = new Vector3(bottomRight.X, bottomRight.Y, 0f);
        Vector3 d = new Vector3(topLeft.X, bottomRight.Y, 0f);
        corners[0] = new VertexPositionColor(a, colour);
        corners[1] = new VertexPositionColor(b, colour);
        corners[2] = new VertexPositionColor(c, colour);
        // Triangles a-b-c and a-c-d share the diagonal a-c and together cover the rectangle.
        corners[3] = new VertexPositionColor(a, colour);
        corners[4] = new VertexPositionColor(c, colour);
        corners[5] = new VertexPositionColor(d, colour);

        device.VertexDeclaration = declaration;
        // Bottom is WindowHeight and top is 0, so Y grows downward as in window pixels. The size
        // is read on every call, so a resized window is followed.
        effect.Projection = Matrix.CreateOrthographicOffCenter(0f, GameHost.WindowWidth, GameHost.WindowHeight, 0f, 0f, 1f);
        effect.Begin();
        effect.CurrentTechnique.Passes[0].Begin();
        // Six vertices in a triangle list make two triangles.
        device.DrawUserPrimitives(PrimitiveType.TriangleList, corners, 0, 2);
        effect.CurrentTechnique.Passes[0].End();
        effect.End();
    }
}
