using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Draws lines in window pixels: the vertices added between Begin and End are taken two at a
/// time, each pair one line.
/// </summary>
internal class LineBatch
{
    private readonly GraphicsDevice device;
    private readonly BasicEffect effect;
    private readonly VertexDeclaration declaration;
    private readonly List<VertexPositionColor> vertices = new List<VertexPositionColor>();

    internal LineBatch(GraphicsDevice device)
    {
        this.device = device;
        effect = new BasicEffect(device, null);
        effect.VertexColorEnabled = true;
        declaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
    }

    internal void Begin()
    {
        vertices.Clear();
    }

    internal void AddVertex(Vector2 position, Color colour)
    {
        vertices.Add(new VertexPositionColor(new Vector3(position.X, position.Y, 0f), colour));
    }

    internal void End()
    {
        VertexPositionColor[] data = vertices.ToArray();
        vertices.Clear();
        // An odd last vertex has no partner and is dropped.
        if (data.Length < 2)
            return;

        device.VertexDeclaration = declaration;
        effect.Projection = Matrix.CreateOrthographicOffCenter(0f, GameHost.WindowWidth, GameHost.WindowHeight, 0f, 0f, 1f);
        effect.Begin();
        effect.CurrentTechnique.Passes[0].Begin();
        for (int i = 0; i + 1 < data.Length; i += 2)
            device.DrawUserPrimitives(PrimitiveType.LineStrip, data, i, 1);
        effect.CurrentTechnique.Passes[0].End();
        effect.End();
    }
}
