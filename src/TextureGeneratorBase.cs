using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Draws chains of segments as thick bodies through XNA, the way TrailRendererBase does through
/// OpenGL: each body is a strip whose edges carry the start of a border texture and whose centre
/// line carries its end, with round joins and caps. The subclass bakes one border texture per
/// colour; they exist after Initialize.
/// </summary>
internal abstract class TextureGeneratorBase : IBatchRenderer, IPathRendererColors, IDisposable
{
    private const int CapSegmentCount = 24;

    /// <summary>
    /// The device the textures are baked and the bodies drawn on.
    /// </summary>
    internal GraphicsDevice Device;

    /// <summary>
    /// The effect the textures are baked and the bodies drawn with.
    /// </summary>
    internal BasicEffect Effect;

    private Texture2D[] segmentTextures;

    private Texture2D startTexture;

    private Texture2D endTexture;

    private bool texturesInitialized;

    private List<Color> colors = new List<Color>();

    private Color startColor = Color.Gray;

    private Color endColor = Color.Gray;

    private Color tintColor = Color.White;

    private float bodyWidth = 64f;

    protected abstract Texture2D CreateBorderTexture(Color baseColor, Color borderColor);

    internal void Initialize()
    {
        if (!texturesInitialized)
        {
            RebuildTextures();
            texturesInitialized = true;
        }
    }

    public List<Color> Colors
    {
        get { return colors; }
        set
        {
            colors = new List<Color>(value);
            if (texturesInitialized)
            {
                RebuildTextures();
            }
        }
    }

    public Color StartColor
    {
        get { return startColor; }
        set
        {
            startColor = value;
            if (texturesInitialized)
            {
                RebuildTextures();
            }
        }
    }

    public Color EndColor
    {
        get { return endColor; }
        set
        {
            endColor = value;
            if (texturesInitialized)
            {
                RebuildTextures();
            }
        }
    }

    public Color TintColor
    {
        get { return tintColor; }
        set
        {
            tintColor = value;
            if (texturesInitialized)
            {
                RebuildTextures();
            }
        }
    }

    /// <summary>
    /// The body width the textures are baked for: their soft edges stay about a texel wide on it.
    /// </summary>
    public float BodyWidth
    {
        get { return bodyWidth; }
        set
        {
            bodyWidth = value;
            if (texturesInitialized)
            {
                RebuildTextures();
            }
        }
    }

    public bool IsEnabled
    {
        get { return Device != null; }
    }

    private void RebuildTextures()
    {
        DisposeTextures();
        int count = Math.Max(colors.Count, 1);
        segmentTextures = new Texture2D[count];
        for (int i = 0; i < count; i++)
        {
            segmentTextures[i] = CreateBorderTexture(colors.Count > 0 ? colors[i] : Color.TransparentBlack, tintColor);
        }
        startTexture = CreateBorderTexture(startColor, tintColor);
        endTexture = CreateBorderTexture(endColor, tintColor);
    }

    public void DrawSprite(Segment segment, float width, Color colour)
    {
        DrawSpriteList(new List<Segment> { segment }, null, width, colour);
    }

    public void DrawSpriteList(List<Segment> segments, Segment previous, float width, Color colour)
    {
        DrawSpriteGradient(segments, previous, width, colour, tintColor);
    }

    /// <summary>
    /// Takes the renderer's colour set: the combo colours, the two special colours and the border.
    /// </summary>
    public void DrawColourGradient(List<Color> colours, Color endColour, Color startColour, Color tint, float width)
    {
        colors = new List<Color>(colours);
        endColor = endColour;
        startColor = startColour;
        tintColor = tint;
        bodyWidth = width;
        if (texturesInitialized)
        {
            RebuildTextures();
        }
    }

    /// <summary>
    /// Bakes a texture for this one call.
    /// </summary>
    public void DrawSpriteGradient(List<Segment> segments, Segment previous, float width, Color colour, Color tint)
    {
        Texture2D texture = CreateBorderTexture(colour, tint);
        DrawSegments(segments, previous, width, texture);
        texture.Dispose();
    }

    /// <summary>
    /// -1 draws in the start colour and -2 in the end colour; other indices pick a colour of
    /// Colors, falling back to the start colour outside it.
    /// </summary>
    public void DrawSpriteRepeat(List<Segment> segments, Segment previous, float width, int colorIndex)
    {
        Initialize();
        Texture2D texture;
        if (colorIndex == -2)
        {
            texture = endTexture;
        }
        else if (colorIndex >= 0 && colorIndex < segmentTextures.Length)
        {
            texture = segmentTextures[colorIndex];
        }
        else
        {
            texture = startTexture;
        }
        DrawSegments(segments, previous, width, texture);
    }

    public void DrawSpriteRepeatTinted(List<Segment> segments, Segment previous, float width, int colorIndex, Color tint)
    {
        Color colour = colorIndex >= 0 && colorIndex < colors.Count ? colors[colorIndex] : startColor;
        DrawSpriteGradient(segments, previous, width, colour, tint);
    }

    /// <summary>
    /// Each segment becomes a strip with a round cap at its end; the first also gets one at its
    /// start when nothing comes before it. Edges sit at depth 0 and the centre line at depth 1,
    /// so where bodies overlap the nearer centre wins.
    /// </summary>
    private void DrawSegments(List<Segment> segments, Segment previous, float width, Texture2D texture)
    {
        GraphicsDevice device = Device;
        if (device == null || Effect == null || segments == null || segments.Count == 0)
        {
            return;
        }

        List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
        for (int i = 0; i < segments.Count; i++)
        {
            Segment segment = segments[i];
            Vector2 direction = segment.EndPosition - segment.StartPosition;
            float length = direction.Length();
            Vector2 normal = length > 0 ? new Vector2(-direction.Y, direction.X) / length * width : new Vector2(0, width);

            AddTriangle(vertices, segment.StartPosition + normal, segment.EndPosition + normal, segment.StartPosition, 0, 0, 1);
            AddTriangle(vertices, segment.EndPosition + normal, segment.EndPosition, segment.StartPosition, 0, 1, 1);
            AddTriangle(vertices, segment.StartPosition - normal, segment.StartPosition, segment.EndPosition - normal, 0, 1, 0);
            AddTriangle(vertices, segment.EndPosition - normal, segment.StartPosition, segment.EndPosition, 0, 1, 1);

            AddCap(vertices, segment.EndPosition, width);
            if (i == 0 && previous == null)
            {
                AddCap(vertices, segment.StartPosition, width);
            }
        }

        Viewport viewport = device.Viewport;
        Effect.World = Matrix.Identity;
        Effect.View = Matrix.Identity;
        Effect.Projection = Matrix.CreateOrthographicOffCenter(0, viewport.Width, viewport.Height, 0, -1, 1);
        Effect.TextureEnabled = true;
        Effect.Texture = texture;
        Effect.VertexColorEnabled = false;

        device.RenderState.DepthBufferEnable = true;
        device.VertexDeclaration = new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements);
        Effect.Begin();
        Effect.CurrentTechnique.Passes[0].Begin();
        device.DrawUserPrimitives(PrimitiveType.TriangleList, vertices.ToArray(), 0, vertices.Count / 3);
        Effect.CurrentTechnique.Passes[0].End();
        Effect.End();
        device.RenderState.DepthBufferEnable = false;
    }

    /// <summary>
    /// A round cap as a fan of triangles around the centre, which carries the texture's end.
    /// </summary>
    private static void AddCap(List<VertexPositionNormalTexture> vertices, Vector2 centre, float width)
    {
        for (int i = 0; i < CapSegmentCount; i++)
        {
            double from = Math.PI * 2 * i / CapSegmentCount;
            double to = Math.PI * 2 * (i + 1) / CapSegmentCount;
            Vector2 first = centre + new Vector2((float)Math.Cos(from), (float)Math.Sin(from)) * width;
            Vector2 second = centre + new Vector2((float)Math.Cos(to), (float)Math.Sin(to)) * width;
            AddTriangle(vertices, centre, first, second, 1, 0, 0);
        }
    }

    /// <summary>
    /// A triangle whose corners carry the given distances from the edge (0) to the centre (1), as
    /// depth and as texture coordinate.
    /// </summary>
    private static void AddTriangle(List<VertexPositionNormalTexture> vertices, Vector2 a, Vector2 b, Vector2 c, float ta, float tb, float tc)
    {
        vertices.Add(new VertexPositionNormalTexture(new Vector3(a.X, a.Y, ta), new Vector3(0, 0, 1), new Vector2(ta, 0)));
        vertices.Add(new VertexPositionNormalTexture(new Vector3(b.X, b.Y, tb), new Vector3(0, 0, 1), new Vector2(tb, 0)));
        vertices.Add(new VertexPositionNormalTexture(new Vector3(c.X, c.Y, tc), new Vector3(0, 0, 1), new Vector2(tc, 0)));
    }

    private void DisposeTextures()
    {
        if (segmentTextures != null)
        {
            foreach (Texture2D texture in segmentTextures)
            {
                texture.Dispose();
            }
            segmentTextures = null;
        }
        if (startTexture != null)
        {
            startTexture.Dispose();
            startTexture = null;
        }
        if (endTexture != null)
        {
            endTexture.Dispose();
            endTexture = null;
        }
    }

    public void Dispose()
    {
        DisposeTextures();
    }
}
