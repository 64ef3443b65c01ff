/*
 * Draws line segments and axis-aligned rectangles in one of two ways: through an XNA effect with
 * prebuilt GPU buffers when GameHost.IsArgon is set, or through immediate-mode OpenGL calls
 * otherwise. On the Argon path LoadContent must run first, because it loads the effect, caches its
 * parameters and builds two vertex/index buffer pairs: one holds a flat body plus two half-disc
 * fans for capped segments, and one holds the body alone. DrawSegment, DrawSprite and
 * DrawSpriteList all funnel into DrawSegments. That method binds one buffer pair and uploads the
 * shared effect values once, then uploads a world matrix, a rotation and, when needed, a colour
 * before each segment's draw. DrawPoint goes through DrawBand, and Dispose releases the GPU
 * buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.OpenGl;

internal class SegmentRenderer : ISpriteRenderer, IDisposable
{
    // "privates"
    private const int cylinderSegments = 15;
    /// <summary>
    /// Byte size of one VertexPositionNormalTexture; both vertex buffers use it as the stream 0
    /// stride.
    /// </summary>
    private int vertexStride;
    private GraphicsDevice GraphicsDevice;
    private Effect Effect;
    private IndexBuffer indexBuffer;
    private IndexBuffer cylinderIndexBuffer;
    private EffectParameter effectTextureParam;
    private EffectParameter effectMatrixParam;
    /// <summary>
    /// For the body-only buffer: primitiveCount holds 6 and verticesPerPrimitive holds 4, and the
    /// draw calls pass them as the vertex count and triangle count respectively.
    /// </summary>
    private int primitiveCount;
    private int cylinderPrimitiveCount;
    private int verticesPerPrimitive;
    /// <summary>
    /// 40 vertices in the capped buffer: 6 body vertices plus two fans of 17.
    /// </summary>
    private int verticesPerCylinder;
    /// <summary>
    /// Index count of the capped buffer: 3 × 34 triangles = 102.
    /// </summary>
    private int cylinderVerticesPerPrimitive;
    private EffectParameter effectBlurRadius;
    private EffectParameter effectColourParam;
    private VertexBuffer vertexBuffer;
    private VertexBuffer cylinderVertexBuffer;
    private VertexDeclaration vertexDeclaration;
    private VertexDeclaration cylinderVertexDeclaration;
    private EffectParameter cylinderEffectMatrixParam;
    // "constants"
    private const string StandardNoGradient = "StandardNoGradient";
    private const string Standard = "Standard";

    /// <summary>
    /// These match OpenGL's primitive enum values and are handed to glBegin.
    /// </summary>
    private const uint GL_TRIANGLE_FAN = 6;
    private const uint GL_QUADS = 7;

    /// <summary>
    /// A segment whose ColourOuter equals this white is drawn in the caller's colour instead.
    /// </summary>
    private static Color defaultColour = Color.White;

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void LoadContent(GraphicsDevice graphicsDevice, ContentManager contentManager)
    {
        // Outside Argon nothing is loaded and every GPU field stays null, which is why the Dispose
        // helper checks for null.
        if (GameHost.IsArgon)
        {
            GraphicsDevice = graphicsDevice;

            Effect = contentManager.Load<Effect>("ArgonEffect");

            // In the draw methods, cylinderMatrix receives the world matrix, transformationMatrix
            // receives a thickness scalar, and texture receives the segment's UnitRotationMatrix.
            cylinderEffectMatrixParam = Effect.Parameters["cylinderMatrix"];
            effectColourParam = Effect.Parameters["colour"];
            effectBlurRadius = Effect.Parameters["blurRadius"];
            effectTextureParam = Effect.Parameters["texture"];
            effectMatrixParam = Effect.Parameters["transformationMatrix"];

            initCylinderBuffer();
        }
    }

    /// <summary>
    /// Builds the capped buffer pair first and then the body-only pair. Both start with the same
    /// six body vertices and twelve indices, so the two pairs share index positions 0–11.
    /// </summary>
    private void initCylinderBuffer()
    {
        // 34 triangles = 4 body triangles + 2 fans × 15; 40 vertices = 6 + 2 × 17.
        verticesPerCylinder = 40;
        cylinderPrimitiveCount = 34;
        cylinderVerticesPerPrimitive = 3 * cylinderPrimitiveCount;
        short[] cylinderIndices = new short[cylinderVerticesPerPrimitive];
        vertexStride = VertexPositionNormalTexture.SizeInBytes;

        VertexPositionNormalTexture[] cylinderVertices = new VertexPositionNormalTexture[verticesPerCylinder];
        // The body has three positions on the y axis, at y = -1, 0 and 1. Each appears twice,
        // differing only in the texture coordinate's second component. The normal's x is 1 on the
        // outer rows and 0 on the centre row.
        cylinderVertices[0] = new VertexPositionNormalTexture(
            new Vector3(0, -1, 0), new Vector3(1, 0, 0), Vector2.Zero);
        cylinderVertices[1] = new VertexPositionNormalTexture(
            new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector2(0, 1));
        cylinderVertices[2] = new VertexPositionNormalTexture(
            new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector2(0, 1));
        cylinderVertices[3] = new VertexPositionNormalTexture(
            new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector2(0, 0));
        cylinderVertices[4] = new VertexPositionNormalTexture(
            new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector2(0, 1));
        cylinderVertices[5] = new VertexPositionNormalTexture(
            new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector2(0, 0));

        // Four triangles: (0,1,2) and (2,3,0) cover y -1..0, while (2,4,3) and (4,5,3) cover y
        // 0..1.
        cylinderIndices[0] = 0;
        cylinderIndices[1] = 1;
        cylinderIndices[2] = 2;
        cylinderIndices[3] = 2;
        cylinderIndices[4] = 3;
        cylinderIndices[5] = 0;
        cylinderIndices[6] = 2;
        cylinderIndices[7] = 4;
        cylinderIndices[8] = 3;
        cylinderIndices[9] = 4;
        cylinderIndices[10] = 5;
        cylinderIndices[11] = 3;

        // The first fan's vertices start at 6 and its indices start at slot 12, right after the
        // body's.
        int baseVertex;
        baseVertex = 6;
        int index = 12;
        for (int i = 0; i < 17; i++)
        {
            float X, Y, Z;

            // The fan centre gets normal x 0 and rim points get 1, mirroring the body's centre row
            // and outer rows.
            if (i == 0)
            {
                X = 0;
                Y = 0;
                Z = 0;
            }
            else
            {
                // A step of 2π/30 from π/2: i = 1 gives π/2, the point (0,1), and i = 16 gives π/2
                // + 15·2π/30 = 3π/2, the point (0,-1). The 16 rim points therefore trace the half
                // circle on the negative-x side.
                float angle = ((i - 1) / 30f * MathHelper.TwoPi) + MathHelper.PiOver2;

                X = (float)Math.Cos(angle);
                Y = (float)Math.Sin(angle);
                Z = 1;
            }

            // Texture coordinate (1,0) marks every vertex of this first fan.
            cylinderVertices[baseVertex + i] = new VertexPositionNormalTexture(
                new Vector3(X, Y, 0), new Vector3(Z, 0, 0), new Vector2(1, 0));
        }

        int VertexCount = 0;
        // Emits 15 triangles as (centre, rim i+1, rim i+2). The last one, i = 14, reaches base +
        // 16, the final rim vertex, so indices 12..56 (45 slots) are filled.
        for (int i = 0; i < cylinderSegments; i++)
        {
            cylinderIndices[index + VertexCount++] = (short)(baseVertex);
            cylinderIndices[index + VertexCount++] = (short)(baseVertex + i + 1);
            cylinderIndices[index + VertexCount++] = (short)(baseVertex + i + 2);
        }

        // The second fan occupies vertices 23..39 and indices 57..101, which fills both arrays
        // exactly.
        baseVertex += 17;
        index += 45;
        for (int i = 0; i < 17; i++)
        {
            float X, Y, Z;

            if (i == 0)
            {
                X = 0;
                Y = 0;
                Z = 0;
            }
            else
            {
                // Same step, but starting from -π/2, so the rim runs from (0,-1) through (1,0) to
                // (0,1) on the positive-x side. Its texture coordinate is (1,1).
                float angle = ((i - 1) / 30f * MathHelper.TwoPi) - MathHelper.PiOver2;

                X = (float)Math.Cos(angle);
                Y = (float)Math.Sin(angle);
                Z = 1;
            }

            cylinderVertices[baseVertex + i] = new VertexPositionNormalTexture(
                new Vector3(X, Y, 0), new Vector3(Z, 0, 0), new Vector2(1, 1));
        }

        VertexCount = 0;
        for (int i = 0; i < cylinderSegments; i++)
        {
            cylinderIndices[index + VertexCount++] = (short)(baseVertex);
            cylinderIndices[index + VertexCount++] = (short)(baseVertex + i + 1);
            cylinderIndices[index + VertexCount++] = (short)(baseVertex + i + 2);
        }

        // Size is in bytes: 40 vertices × stride.
        cylinderVertexBuffer = new VertexBuffer(GraphicsDevice, cylinderVertices.Length * vertexStride, ResourceUsage.None, ResourceManagementMode.Automatic);
        cylinderVertexBuffer.SetData(cylinderVertices);

        cylinderVertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionNormalTexture.VertexElements);

        // Size is in bytes: 102 sixteen-bit indices × 2 = 204.
        cylinderIndexBuffer = new IndexBuffer(GraphicsDevice, cylinderVerticesPerPrimitive * 2,
                                                   ResourceUsage.None,
                                                   ResourceManagementMode.Automatic,
                                                   IndexElementSize.SixteenBits);
        cylinderIndexBuffer.SetData(cylinderIndices);

        // From here on, the body-only pair is built.
        primitiveCount = 6;
        verticesPerPrimitive = 4;

        // Fresh arrays of the same lengths, but only the first 6 vertices and 12 indices are
        // filled. The draws on this pair read only 6 vertices and 4 triangles, so the zeroed tail
        // is never drawn.
        cylinderIndices = new short[cylinderVerticesPerPrimitive];

        vertexStride = VertexPositionNormalTexture.SizeInBytes;

        cylinderVertices = new VertexPositionNormalTexture[verticesPerCylinder];
        cylinderVertices[0] = new VertexPositionNormalTexture(
            new Vector3(0, -1, 0), new Vector3(1, 0, 0), Vector2.Zero);
        cylinderVertices[1] = new VertexPositionNormalTexture(
            new Vector3(0, -1, 0), new Vector3(1, 0, 0), new Vector2(0, 1));
        cylinderVertices[2] = new VertexPositionNormalTexture(
            new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector2(0, 1));
        cylinderVertices[3] = new VertexPositionNormalTexture(
            new Vector3(0, 0, 0), new Vector3(0, 0, 0), new Vector2(0, 0));
        cylinderVertices[4] = new VertexPositionNormalTexture(
            new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector2(0, 1));
        cylinderVertices[5] = new VertexPositionNormalTexture(
            new Vector3(0, 1, 0), new Vector3(1, 0, 0), new Vector2(0, 0));

        cylinderIndices[0] = 0;
        cylinderIndices[1] = 1;
        cylinderIndices[2] = 2;
        cylinderIndices[3] = 2;
        cylinderIndices[4] = 3;
        cylinderIndices[5] = 0;
        cylinderIndices[6] = 2;
        cylinderIndices[7] = 4;
        cylinderIndices[8] = 3;
        cylinderIndices[9] = 4;
        cylinderIndices[10] = 5;
        cylinderIndices[11] = 3;

        vertexBuffer = new VertexBuffer(GraphicsDevice, cylinderVertices.Length * vertexStride, ResourceUsage.None, ResourceManagementMode.Automatic);
        vertexBuffer.SetData(cylinderVertices);

        vertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionNormalTexture.VertexElements);

        indexBuffer = new IndexBuffer(GraphicsDevice, cylinderVerticesPerPrimitive * 2,
                                                   ResourceUsage.None,
                                                   ResourceManagementMode.Automatic,
                                                   IndexElementSize.SixteenBits);
        indexBuffer.SetData(cylinderIndices);
    }

    /// <summary>
    /// Fills the axis-aligned rectangle whose opposite corners are origin and destination. It does
    /// this by drawing a horizontal uncapped segment along the rectangle's vertical midline, with
    /// half the height as its thickness.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void DrawBand(Vector2 origin, Vector2 destination, Color colour)
    {
        if (GameHost.IsArgon)
        {
            // After the swap, origin is the corner with the smaller Y, so k below is the midline.
            if (origin.Y > destination.Y)
            {
                var t = origin;
                origin = destination;
                destination = t;
            }

            Effect.CurrentTechnique = Effect.Techniques["StandardNoGradient"];

            Effect.Begin();

            var ef = Effect.CurrentTechnique.Passes[0];

            GraphicsDevice.VertexDeclaration = vertexDeclaration;
            GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
            GraphicsDevice.Indices = indexBuffer;

            // Uses the same culling as the uncapped path in DrawSegments.
            GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            ef.Begin();

            effectBlurRadius.SetValue(0);

            // The byte channels are scaled to 0..1, as the effect's colour parameter expects.
            Vector4 colourVec = new Vector4(
                (float)colour.R / 255,
                (float)colour.G / 255,
                (float)colour.B / 255,
                (float)colour.A / 255);

            effectColourParam.SetValue(colourVec);

            int PrimitiveCount = primitiveCount;
            int VerticesPerPrimitive = verticesPerPrimitive;

            // Example: origin (30,20) and destination (10,50) swap to origin (10,50)… more
            // precisely, since 50 > 20 they swap to origin (30,20) and destination (10,50), giving
            // h = 15 and k = 35. The segment then runs from (30,35) to (10,35) with thickness 15,
            // so the band spans y 20..50.
            float h = Math.Abs((float)(destination.Y - origin.Y) / 2);
            float k = (float)origin.Y + Math.Abs((float)(destination.Y - origin.Y) / 2);

            if (h != 0f)
            {
                effectMatrixParam.SetValue(h);
            }

            Segment d = new Segment(new Vector2((float)origin.X, (float)k), new Vector2((float)destination.X, (float)k));

            Matrix worldMatrix = d.CalculateVectorTransformation() * Matrix.Identity * BeatmapData.ViewMatrix;

            cylinderEffectMatrixParam.SetValue(worldMatrix);
            effectTextureParam.SetValue(d.UnitRotationMatrix);

            // For a zero-height rectangle, the thickness parameter receives the segment's
            // LineLength instead of h.
            if (h == 0)
            {
                effectMatrixParam.SetValue(d.LineLength);
            }

            // The parameters were changed after the pass began, and XNA only applies such changes
            // once CommitChanges is called.
            Effect.CommitChanges();

            // In XNA's argument order this means 6 vertices and 4 triangles, i.e. the body without
            // caps.
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, PrimitiveCount, 0, VerticesPerPrimitive);

            ef.End();
            Effect.End();
        }
        else
        {
            // The GL path fills the same rectangle directly with one quad in the current colour.
            Gl.glColor4ub(colour.R, colour.G, colour.B, colour.A);
            Gl.glBegin(GL_QUADS);
            Gl.glVertex2f((float)origin.X, (float)destination.Y);
            Gl.glVertex2f((float)destination.X, (float)destination.Y);
            Gl.glVertex2f((float)destination.X, (float)origin.Y);
            Gl.glVertex2f((float)origin.X, (float)origin.Y);
            Gl.glEnd();
        }
    }

    /// <summary>
    /// Draws one capped, unblurred segment through DrawSprite.
    /// </summary>
    internal void DrawSegment(Segment path, float thickness, Color colour)
    {
        DrawSprite(path, thickness, colour);
    }

    public void DrawSprite(Segment path, float thickness, Color colour)
    {
        // Wraps the single segment in a one-element list for DrawSpriteList.
        DrawSpriteList(new List<Segment>(1) { path }, null, thickness, colour);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void DrawSpriteList(List<Segment> paths, Segment borderSlider, float thickness, Color colour)
    {
        // Every segment is drawn with caps, no blur and the StandardNoGradient technique;
        // borderSlider is not passed on.
        DrawSegments(paths, thickness, colour, 0, StandardNoGradient, true);
    }

    /// <summary>
    /// Draws every segment in paths using one technique and one pass. On Argon, the thickness, blur
    /// and base colour are uploaded once; the per-segment world matrix, rotation and, when it
    /// differs, the colour are uploaded inside the loop.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void DrawSegments(List<Segment> paths, float thickness, Color colour, float blurRadius, string shader, bool cap)
    {
        if (GameHost.IsArgon)
        {
            // On builds below 2, "Standard"-prefixed names get "_Cylinder" appended, e.g.
            // "StandardNoGradient" becomes "StandardNoGradient_Cylinder".
            if (GameHost.Build < 2)
            {
                if (shader.StartsWith("Standard"))
                {
                    shader += "_Cylinder";
                }
            }

            // A null name selects the effect's first technique.
            if (shader == null)
            {
                Effect.CurrentTechnique = Effect.Techniques[0];
            }
            else
            {
                EffectTechnique technique = Effect.Techniques[shader];
                Effect.CurrentTechnique = technique;
            }

            Effect.Begin();

            var ef = Effect.CurrentTechnique.Passes[0];

            int primitiveCount, verticesPerPrimitive;

            // Capped drawing binds the 40-vertex pair with culling off; uncapped drawing binds the
            // body-only pair with clockwise faces culled.
            if (cap)
            {
                GraphicsDevice.VertexDeclaration = cylinderVertexDeclaration;
                GraphicsDevice.Vertices[0].SetSource(cylinderVertexBuffer, 0, vertexStride);
                GraphicsDevice.Indices = cylinderIndexBuffer;

                GraphicsDevice.RenderState.CullMode = CullMode.None;

                // Passed as 40 vertices and 34 triangles, in XNA's argument order.
                primitiveCount = this.verticesPerCylinder;
                verticesPerPrimitive = this.cylinderPrimitiveCount;
            }
            else
            {
                GraphicsDevice.VertexDeclaration = vertexDeclaration;
                GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, vertexStride);
                GraphicsDevice.Indices = indexBuffer;

                GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

                primitiveCount = this.primitiveCount;
                verticesPerPrimitive = this.verticesPerPrimitive;
            }

            ef.Begin();

            effectBlurRadius.SetValue(blurRadius);

            Vector4 colourVec = new Vector4(
                (float)colour.R / 255,
                (float)colour.G / 255,
                (float)colour.B / 255,
                (float)colour.A / 255);

            effectColourParam.SetValue(colourVec);

            effectMatrixParam.SetValue(thickness);

            // Tracks the last uploaded colour, so runs of segments with the same colour skip the
            // upload. Example: colours white, red, red, white upload the argument colour once,
            // then red once, then the argument colour again.
            Color prevColour = colour;

            foreach (Segment path in paths)
            {
                Matrix worldMatrix = path.CalculateVectorTransformation() * Matrix.Identity * BeatmapData.ViewMatrix;
                cylinderEffectMatrixParam.SetValue(worldMatrix);

                Color segmentColour = path.ColourOuter != defaultColour ? path.ColourOuter : colour;
                if (segmentColour != prevColour)
                {
                    effectColourParam.SetValue(new Vector4(
                        (float)segmentColour.R / 255,
                        (float)segmentColour.G / 255,
                        (float)segmentColour.B / 255,
                        (float)segmentColour.A / 255));
                    prevColour = segmentColour;
                }

                effectTextureParam.SetValue(path.UnitRotationMatrix);
                // Needed on every iteration, because the matrix and rotation change inside the
                // active pass.
                Effect.CommitChanges();

                GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, primitiveCount, 0, verticesPerPrimitive);
            }

            ef.End();
            Effect.End();
        }
        else
        {
            Gl.glColor4ub(colour.R, colour.G, colour.B, colour.A);

            // With "Combo Colours" each segment is a single solid quad. Any other shader value
            // splits it into two quads whose centre line is drawn at alpha 128.
            bool drawCirclesBetween = (shader == "Combo Colours");
            Color baseColour = colour;

            foreach (Segment path in paths)
            {
                // norm is perpendicular to the segment and has length thickness. Example: start
                // (0,0), end (10,0) and thickness 5 give norm (0,-5), so vert1 = (0,-5), vert2 =
                // (0,5), vert3 = (10,5) and vert4 = (10,-5).
                Vector2 area = Vector2.Normalize(path.EndPosition - path.StartPosition);
                Vector2 norm = new Vector2(thickness * area.Y, -thickness * area.X);

                colour = path.ColourOuter != defaultColour ? path.ColourOuter : baseColour;
                Gl.glColor4ub(colour.R, colour.G, colour.B, colour.A);

                Gl.glBegin(GL_QUADS);

                Vector2 vert1 = path.StartPosition + norm;
                Vector2 vert2 = path.StartPosition - norm;
                Vector2 vert3 = path.EndPosition - norm;
                Vector2 vert4 = path.EndPosition + norm;

                Gl.glVertex2f(vert1.X, vert1.Y);
                Gl.glVertex2f(vert4.X, vert4.Y);

                // GL_QUADS takes the vertices four at a time. This block turns vert1, vert4 plus
                // the end and start points into one quad, and the repeated start and end points
                // plus vert3, vert2 into a second. The colour is reset to full alpha before vert3
                // so the outer edges stay opaque.
                if (!drawCirclesBetween)
                {
                    Gl.glColor4ub(colour.R, colour.G, colour.B, 128);
                    Gl.glVertex2f(path.EndPosition.X, path.EndPosition.Y);
                    Gl.glVertex2f(path.StartPosition.X, path.StartPosition.Y);
                    Gl.glVertex2f(path.StartPosition.X, path.StartPosition.Y);
                    Gl.glVertex2f(path.EndPosition.X, path.EndPosition.Y);
                    Gl.glColor4ub(colour.R, colour.G, colour.B, colour.A);
                }

                Gl.glVertex2f(vert3.X, vert3.Y);
                Gl.glVertex2f(vert2.X, vert2.Y);

                Gl.glEnd();

                // The two start angles differ by π, so the caps are half discs on opposite sides
                // of the segment.
                if (cap)
                {
                    DrawArc(path.StartPosition.X, path.StartPosition.Y, thickness, (float)(path.AbsoluteAngleStart + 2.5 * Math.PI), colour, true);
                    DrawArc(path.EndPosition.X, path.EndPosition.Y, thickness, (float)(path.AbsoluteAngleStart + 1.5 * Math.PI), colour, true);
                }
            }
        }
    }

    /// <summary>
    /// Draws a half disc of radius r centred at (x, y) as a triangle fan, sweeping π from
    /// startAngle. The centre vertex is always at alpha 128.
    /// </summary>
    internal void DrawArc(float x, float y, float r, float startAngle, Color colour, bool cylinder)
    {
        Gl.glBegin(GL_TRIANGLE_FAN);

        Gl.glColor4ub(colour.R, colour.G, colour.B, 128);
        Gl.glVertex2d(x, y);

        // Without the cylinder shading, the whole rim is drawn at the colour's own alpha.
        if (!cylinder)
        {
            Gl.glColor4ub(colour.R, colour.G, colour.B, colour.A);
        }

        float NoOfTriangles = 30;
        // 2π/30 is a 12° step, the same spacing the Argon cap fans use.
        float angleIncrement = (float)(2 * Math.PI / NoOfTriangles);
        float endAngle = (float)(Math.PI + startAngle);

        for (float angle = startAngle; angle <= endAngle; angle += angleIncrement)
        {
            if (cylinder)
            {
                // Alpha falls from 1 at both ends of the sweep to a floor of 0.55 at its middle.
                // Example: a quarter of the way in, |−0.5| gives sqrt 0.707. With colour.A = 255,
                // the middle gets (byte)(0.55 × 255) = 140.
                float alpha = (float)Math.Max(0.55f, Math.Sqrt(Math.Abs((angle - startAngle - Math.PI / 2) / (Math.PI / 2))));
                Gl.glColor4ub(colour.R, colour.G, colour.B, (byte)(alpha * colour.A));
            }
            Gl.glVertex2d(x + Math.Cos(angle) * r, y + Math.Sin(angle) * r);
        }

        Gl.glEnd();
    }

    /// <summary>
    /// Draws a 4 × 4 square centred on the point. Example: (100,50) gives corners (98,48) and
    /// (102,52); on Argon this becomes a band with h = 2 along y = 50.
    /// </summary>
    public void DrawPoint(double x, double y, Color colour)
    {
        DrawBand(new Vector2((float)(x - 2), (float)(y - 2)), new Vector2((float)(x + 2), (float)(y + 2)), colour);
    }

    /// <summary>
    /// Always reports false.
    /// </summary>
    public bool IsEnabled()
    {
        return false;
    }

    /// <summary>
    /// The finalizer passes false, so no buffer is touched from the finalizer thread.
    /// </summary>
    ~SegmentRenderer()
    {
        Dispose3(false);
    }

    public void Dispose()
    {
        Dispose3(true);
        // Everything is released above, so the finalizer no longer needs to run.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Called when the GPU resource is being disposed.
    /// </summary>
    /// <param name="disposing">If true, the method has been called directly or indirectly by a user's code, so managed and unmanaged resources will be disposed.
    /// If false, the method has been called by the runtime from inside the finalizer and only unmanaged resources can be disposed.</param>
    protected virtual void Dispose3(bool disposing)
    {
        // Frees both index buffers, both vertex buffers and both declarations; the Effect itself
        // is not disposed here.
        if (disposing)
        {
            Dispose(cylinderIndexBuffer);
            Dispose(indexBuffer);
            Dispose(cylinderVertexBuffer);
            Dispose(vertexBuffer);
            Dispose(cylinderVertexDeclaration);
            Dispose(vertexDeclaration);
        }
    }

    /// <summary>
    /// Skips null resources, which is the case for all six when LoadContent ran outside Argon or
    /// was never called.
    /// </summary>
    private void Dispose(IDisposable resource)
    {
        if (resource != null)
        {
            resource.Dispose();
        }
    }
}
