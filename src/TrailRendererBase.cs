/// <summary>
/// Draws path segments with immediate-mode OpenGL, each as a textured body strip plus triangle-fan
/// caps, sampled from texture x 0 on the edges to a centre value on the centre line. Every texture
/// comes from the abstract __nd4b62bc66e38d1c49caee52a, called with a colour and the tint. One
/// texture is cached per entry of Colors, plus one each for the start and end colours, and a
/// property setter rebuilds them only when it sees a changed value. Initialize must run before
/// drawing, since it builds the cap vertex table and the first textures. Draw calls either pick a
/// cached texture by index or build one and dispose it after the call.
/// </summary>
internal abstract class TrailRendererBase : IBatchRenderer, IPathRendererColors, System.IDisposable {
    /// <summary>
    /// Cap fans use this many slices over a half circle, π/24 or 7.5° each; it is also the upper
    /// limit on the joint fan in DrawSegment.
    /// </summary>
    private const int CapSegmentCount = 24;

    private const float EdgeOverlap = 0.0003f;

    private const float CentreDepthOffset = 0.0001f;

    private const float EdgeDepth = 0f;

    private int bodyVertexCount;

    private int circleSegmentCount;

    private int bodyStripCount;

    private int maxCapSegments;

    private int capStripCount;

    private int capVertexCount;

    protected GlTexture[] SegmentTextures;

    protected GlTexture StartCapTexture;

    protected GlTexture EndCapTexture;

    private Microsoft.Xna.Framework.Vector3[] capVertices;

    private bool geometryInitialized;

    private bool texturesInitialized;

    private System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color> colors = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color>();

    private Microsoft.Xna.Framework.Graphics.Color endColor = Microsoft.Xna.Framework.Graphics.Color.Gray;

    private Microsoft.Xna.Framework.Graphics.Color startColor = Microsoft.Xna.Framework.Graphics.Color.Gray;

    private Microsoft.Xna.Framework.Graphics.Color tintColor = Microsoft.Xna.Framework.Graphics.Color.White;

    private float bodyWidth = 64f;

    /// <summary>
    /// Produces a texture from a colour and a tint; the caller owns the result and disposes it.
    /// </summary>
    protected abstract GlTexture __nd4b62bc66e38d1c49caee52a(Microsoft.Xna.Framework.Graphics.Color p0, Microsoft.Xna.Framework.Graphics.Color p1);

    protected abstract System.Drawing.Size TextureSize {
        get;
    }

    /// <summary>
    /// Each half runs only once. Setters called before this only store their values, and texture
    /// rebuilding from setters starts once texturesInitialized is set.
    /// </summary>
    internal void Initialize() {
        if (!this.geometryInitialized) {
            this.capStripCount = 6;
            this.bodyStripCount = 4;
            this.bodyVertexCount = 6;
            this.capVertexCount = 26;
            this.maxCapSegments = CapSegmentCount;
            this.circleSegmentCount = 72;
            this.BuildCapVertices();
            this.geometryInitialized = true;
        }
        if (!this.texturesInitialized) {
            this.RebuildTextures();
            this.texturesInitialized = true;
        }
    }

    public System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color> Colors {
        get {
            return this.colors;
        }
        // Stores a copy of value, and rebuilds segment textures, only if the count or some element
        // differs. An equal list costs nothing, and later edits to the caller's list do not reach
        // this one; value must not be null.
        set {
            if (value.Count != this.colors.Count) {
                this.colors = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color>(value);
                if (this.texturesInitialized) {
                    this.RebuildSegmentTextures();
                }
                return;
            }
            for (int i = 0; i < value.Count; i++) {
                if (value[i] != this.colors[i]) {
                    this.colors = new System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color>(value);
                    if (this.texturesInitialized) {
                        this.RebuildSegmentTextures();
                    }
                    return;
                }
            }
        }
    }

    public Microsoft.Xna.Framework.Graphics.Color EndColor {
        get {
            return this.endColor;
        }
        set {
            if (this.endColor == value) {
                return;
            }
            this.endColor = value;
            if (this.texturesInitialized) {
                this.RebuildEndCapTexture();
            }
        }
    }

    public Microsoft.Xna.Framework.Graphics.Color StartColor {
        get {
            return this.startColor;
        }
        set {
            if (this.startColor == value) {
                return;
            }
            this.startColor = value;
            if (this.texturesInitialized) {
                this.RebuildStartCapTexture();
            }
        }
    }

    public Microsoft.Xna.Framework.Graphics.Color TintColor {
        get {
            return this.tintColor;
        }
        // The tint goes into every generated texture, so a change rebuilds the segment textures
        // and both caps.
        set {
            if (this.tintColor == value) {
                return;
            }
            this.tintColor = value;
            if (this.texturesInitialized) {
                this.RebuildTextures();
            }
        }
    }

    public float BodyWidth {
        get {
            return this.bodyWidth;
        }
        set {
            if (this.bodyWidth == value) {
                return;
            }
            this.bodyWidth = value;
            if (this.texturesInitialized) {
                this.RebuildTextures();
            }
        }
    }

    public bool IsEnabled {
        get {
            return true;
        }
    }

    private void RebuildSegmentTextures() {
        int num = this.colors.Count;
        // With no colours, one texture is made from TransparentBlack and the tint, so index 0
        // stays valid for DrawSpriteRepeat.
        if (num == 0) {
            this.SegmentTextures = new GlTexture[1];
            this.SegmentTextures[0] = this.__nd4b62bc66e38d1c49caee52a(Microsoft.Xna.Framework.Graphics.Color.TransparentBlack, this.tintColor);
            return;
        }
        if (this.SegmentTextures != null) {
            GlTexture[] array = this.SegmentTextures;
            for (int i = 0; i < array.Length; i++) {
                GlTexture texture = array[i];
                if (texture != null) {
                    texture.Dispose();
                }
            }
        }
        this.SegmentTextures = new GlTexture[num];
        for (int j = 0; j < num; j++) {
            this.SegmentTextures[j] = this.__nd4b62bc66e38d1c49caee52a(this.colors[j], this.tintColor);
        }
    }

    private void RebuildEndCapTexture() {
        if (this.EndCapTexture != null) {
            this.EndCapTexture.Dispose();
        }
        this.EndCapTexture = this.__nd4b62bc66e38d1c49caee52a(this.endColor, this.tintColor);
    }

    private void RebuildStartCapTexture() {
        if (this.StartCapTexture != null) {
            this.StartCapTexture.Dispose();
        }
        this.StartCapTexture = this.__nd4b62bc66e38d1c49caee52a(this.startColor, this.tintColor);
    }

    private void RebuildTextures() {
        this.RebuildSegmentTextures();
        this.RebuildEndCapTexture();
        this.RebuildStartCapTexture();
    }

    private void BuildCapVertices() {
        // Holds 25 points, capVertexCount - 1, on a half circle from (0,-1) through (1,0) to
        // (0,1); the two endpoints are written exactly. For i = 6, θ = π/4 gives about (0.707,
        // -0.707).
        this.capVertices = new Microsoft.Xna.Framework.Vector3[this.capVertexCount - 1];
        float num = 24f;
        float num2 = 3.14159274f / num;
        this.capVertices[0] = new Microsoft.Xna.Framework.Vector3(0f, -1f, 0f);
        for (int i = 1; i < CapSegmentCount; i++) {
            float num3 = (float) i * num2;
            this.capVertices[i] = new Microsoft.Xna.Framework.Vector3((float) System.Math.Sin((double) num3), -((float) System.Math.Cos((double) num3)), 0f);
        }
        this.capVertices[CapSegmentCount] = new Microsoft.Xna.Framework.Vector3(0f, 1f, 0f);
    }

    public void DrawSprite(Segment segment, float width, Microsoft.Xna.Framework.Graphics.Color color) {
        System.Collections.Generic.List<Segment> list = new System.Collections.Generic.List<Segment>(1);
        list.Add(segment);
        this.DrawSpriteList(list, null, width, color);
    }

    public void DrawSpriteList(System.Collections.Generic.List<Segment> segments, Segment previous, float width, Microsoft.Xna.Framework.Graphics.Color color) {
        this.DrawSpriteGradient(segments, previous, width, color, this.tintColor);
    }

    /// <summary>
    /// The texture is built for this one call and disposed after drawing; DrawSpriteList passes the
    /// stored tint.
    /// </summary>
    public void DrawSpriteGradient(System.Collections.Generic.List<Segment> segments, Segment previous, float width, Microsoft.Xna.Framework.Graphics.Color color, Microsoft.Xna.Framework.Graphics.Color tint) {
        GlTexture texture = this.__nd4b62bc66e38d1c49caee52a(color, tint);
        this.DrawSegments(segments, width, texture, previous);
        texture.Dispose();
    }

    /// <summary>
    /// -2 selects the end cap texture and -1 the start cap texture. An index within SegmentTextures
    /// picks that texture, and any other value falls back to the start cap: with three colours, 2
    /// gives SegmentTextures[2] and 5 gives the start cap.
    /// </summary>
    public void DrawSpriteRepeat(System.Collections.Generic.List<Segment> segments, Segment previous, float width, int colorIndex) {
        if (colorIndex != -2) {
            if (colorIndex == -1) {
                this.DrawSegments(segments, width, this.StartCapTexture, previous);
                return;
            }
        } else {
            this.DrawSegments(segments, width, this.EndCapTexture, previous);
            return;
        }
        if (colorIndex >= this.SegmentTextures.Length || colorIndex < 0) {
            this.DrawSegments(segments, width, this.StartCapTexture, previous);
            return;
        }
        this.DrawSegments(segments, width, this.SegmentTextures[colorIndex], previous);
    }

    public void DrawSpriteRepeatTinted(System.Collections.Generic.List<Segment> segments, Segment previous, float width, int colorIndex, Microsoft.Xna.Framework.Graphics.Color tint) {
        // colorIndex indexes colors directly, so it must be within that list; the -1 and -2 codes
        // are not handled, and a new texture is built for each call.
        this.DrawSpriteGradient(segments, previous, width, this.colors[colorIndex], tint);
    }

    /// <summary>
    /// Issues no drawing of its own and only assigns the five properties. TintColor and BodyWidth
    /// come last and rebuild every texture when they change, repeating any rebuilds the earlier
    /// setters made in the same call.
    /// </summary>
    public void DrawColourGradient(System.Collections.Generic.List<Microsoft.Xna.Framework.Graphics.Color> colours, Microsoft.Xna.Framework.Graphics.Color endColour, Microsoft.Xna.Framework.Graphics.Color startColour, Microsoft.Xna.Framework.Graphics.Color tint, float width) {
        this.Colors = colours;
        this.EndColor = endColour;
        this.StartColor = startColour;
        this.TintColor = tint;
        this.BodyWidth = width;
    }

    /// <summary>
    /// Six vertices in a GL_TRIANGLE_STRIP give four triangles: edge rows at y -1 and 1 with
    /// texture x 0, and a centre row at y 0.0001 and z 1 with the centre value. Each row spans x
    /// -0.0003 to 1.0003, so a body slightly overlaps its neighbours.
    /// </summary>
    private void DrawBody() {
        osu.Graphics.OpenGl.Gl.glBegin(5u);
        osu.Graphics.OpenGl.Gl.glTexCoord2f(0f, 0f);
        osu.Graphics.OpenGl.Gl.glVertex3f(-0.0003f, -1f, 0f);
        osu.Graphics.OpenGl.Gl.glVertex3f(1.00030005f, -1f, 0f);
        // GL_TEXTURE_2D uses normalised coordinates, so the centre samples at 1 - 1/Width,
        // 0.9921875 for width 128; any other target gets the width in texels.
        osu.Graphics.OpenGl.Gl.glTexCoord2f((GlConstants.TextureTarget == 3553u) ? (1f - 1f / (float) this.TextureSize.Width) : ((float) this.TextureSize.Width), 0f);
        osu.Graphics.OpenGl.Gl.glVertex3f(-0.0003f, 0.0001f, 1f);
        osu.Graphics.OpenGl.Gl.glVertex3f(1.00030005f, 0.0001f, 1f);
        osu.Graphics.OpenGl.Gl.glTexCoord2f(0f, 0f);
        osu.Graphics.OpenGl.Gl.glVertex3f(-0.0003f, 1f, 0f);
        osu.Graphics.OpenGl.Gl.glVertex3f(1.00030005f, 1f, 0f);
        osu.Graphics.OpenGl.Gl.glEnd();
    }

    /// <summary>
    /// GL_TRIANGLE_FAN around the origin at z 1, with capVertices 0 to segmentCount on the rim,
    /// gives segmentCount slices of 7.5°. segmentCount must not exceed 24, and zero or less draws
    /// nothing.
    /// </summary>
    private void DrawCap(int segmentCount) {
        if (segmentCount <= 0) {
            return;
        }
        osu.Graphics.OpenGl.Gl.glBegin(6u);
        osu.Graphics.OpenGl.Gl.glTexCoord2f((GlConstants.TextureTarget == 3553u) ? (1f - 1f / (float) this.TextureSize.Width) : ((float) this.TextureSize.Width), 0f);
        osu.Graphics.OpenGl.Gl.glVertex3f(0f, 0f, 1f);
        osu.Graphics.OpenGl.Gl.glTexCoord2f(0f, 0f);
        for (int i = 0; i <= segmentCount; i++) {
            Microsoft.Xna.Framework.Vector3 vector = this.capVertices[i];
            osu.Graphics.OpenGl.Gl.glVertex3f(vector.X, vector.Y, vector.Z);
        }
        osu.Graphics.OpenGl.Gl.glEnd();
    }

    private void DrawSegments(System.Collections.Generic.List<Segment> segments, float width, GlTexture texture, Segment previous) {
        // GL_ENABLE_BIT saves only the enable flags toggled below for glPopAttrib; the depth mask,
        // depth function and colour set here stay as set.
        osu.Graphics.OpenGl.Gl.glPushAttrib(8192u);
        // With culling off, the cap matrices with negative scales, which reverse winding, still
        // draw.
        osu.Graphics.OpenGl.Gl.glDisable(2884u);
        osu.Graphics.OpenGl.Gl.glDisable(3042u);
        osu.Graphics.OpenGl.Gl.glEnable(2929u);
        osu.Graphics.OpenGl.Gl.glDepthMask(1);
        osu.Graphics.OpenGl.Gl.glDepthFunc(515u);
        osu.Graphics.OpenGl.Gl.glEnable(GlConstants.TextureTarget);
        osu.Graphics.OpenGl.Gl.glColor3ub(255, 255, 255);
        osu.Graphics.OpenGl.Gl.glMatrixMode(5888u);
        osu.Graphics.OpenGl.Gl.glLoadIdentity();
        osu.Graphics.OpenGl.Gl.glBindTexture(GlConstants.TextureTarget, texture.TextureId);
        // GL_LINEAR for the minify and magnify filters, so the ramp is interpolated between
        // texels.
        osu.Graphics.OpenGl.Gl.glTexParameteri(GlConstants.TextureTarget, 10241u, 9729);
        osu.Graphics.OpenGl.Gl.glTexParameteri(GlConstants.TextureTarget, 10240u, 9729);
        // segments must not be empty, since segments[count - 1] is always read. For A, B, C the
        // calls are (previous, A, B), (A, B, C) and (B, C, null), so only C gets the full end cap.
        int count = segments.Count;
        for (int i = 1; i < count; i++) {
            this.DrawSegment(previous, segments[i - 1], segments[i], width);
            previous = segments[i - 1];
        }
        this.DrawSegment(previous, segments[count - 1], null, width);
        osu.Graphics.OpenGl.Gl.glLoadIdentity();
        osu.Graphics.OpenGl.Gl.glPopAttrib();
    }

    private void DrawSegment(Segment previous, Segment current, Segment next, float width) {
        // Body is scaled along x by current.LineLength and across to ±width, then
        // placed by current.CalculateVectorTransformation().
        osu.Graphics.OpenGl.Gl.glLoadMatrixf(GraphicsHelpers.MatrixToArray(new Microsoft.Xna.Framework.Matrix(current.LineLength, 0f, 0f, 0f, 0f, width, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f) * current.CalculateVectorTransformation()));
        this.DrawBody();
        bool flag;
        int num;
        if (next == null) {
            flag = false;
            num = this.maxCapSegments;
        } else {
            // The turn to the next segment is brought into -π..π with at most one 2π correction.
            // Start angles 0.2 and 0.7 give 0.5 rad, ceil(0.5 × 24 / π) = ceil(3.82) = 4 slices or
            // 30° of fan; a turn of exactly 0 draws no fan.
            float num2 = next.AbsoluteAngleStart - current.AbsoluteAngleStart;
            if ((double) num2 > 3.1415926535897931) {
                num2 -= 6.28318548f;
            }
            if ((double) num2 < -3.1415926535897931) {
                num2 += 6.28318548f;
            }
            if ((double) num2 < 0.0) {
                // A negative turn makes the fan's y scale negative, mirroring it across the
                // segment's x axis.
                flag = true;
                num = (int) global::System.Math.Ceiling(-num2 * 24f / 3.1415926535897931);
            } else {
                if ((double) num2 > 0.0) {
                    flag = false;
                    num = (int) global::System.Math.Ceiling(num2 * 24f / 3.1415926535897931);
                } else {
                    flag = false;
                    num = 0;
                }
            }
        }
        // Keeps the fan within the 25 cap points; a turn of π gives exactly 24.
        num = global::System.Math.Min(num, this.maxCapSegments);
        if (flag) {
            osu.Graphics.OpenGl.Gl.glLoadMatrixf(GraphicsHelpers.MatrixToArray(new Microsoft.Xna.Framework.Matrix(width, 0f, 0f, 0f, 0f, -width, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f) * current.cej()));
        }
        else {
            osu.Graphics.OpenGl.Gl.glLoadMatrixf(GraphicsHelpers.MatrixToArray(new Microsoft.Xna.Framework.Matrix(width, 0f, 0f, 0f, 0f, width, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f) * current.cej()));
        }
        this.DrawCap(num);
        bool flag2 = false;
        // A start cap is drawn when there is no previous segment or when current.StartPosition differs from
        // previous.EndPosition.
        if (previous == null) {
            flag2 = true;
        }
        else {
            if (current.StartPosition != previous.EndPosition) {
                flag2 = true;
            }
        }
        if (flag2) {
            // Scaling both axes by -width turns the +x half circle around, so this cap sits behind
            // the segment's start in the body's transform.
            osu.Graphics.OpenGl.Gl.glLoadMatrixf(GraphicsHelpers.MatrixToArray(new Microsoft.Xna.Framework.Matrix(-width, 0f, 0f, 0f, 0f, -width, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f) * current.CalculateVectorTransformation()));
            this.DrawCap(this.maxCapSegments);
        }
    }

    /// <summary>
    /// The finalizer passes false, and Dispose4 releases nothing in that case.
    /// </summary>
    ~TrailRendererBase() {
        this.Dispose4(false);
    }

    public void Dispose() {
        this.Dispose4(true);
        System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose4(bool disposing) {
        if (disposing) {
            if (this.SegmentTextures == null) {
                return;
            }
            GlTexture[] array = this.SegmentTextures;
            for (int i = 0; i < array.Length; i++) {
                GlTexture texture = array[i];
                this.DisposeIfNotNull(texture);
            }
            this.DisposeIfNotNull(this.StartCapTexture);
            this.DisposeIfNotNull(this.EndCapTexture);
        }
    }

    private void DisposeIfNotNull(System.IDisposable disposable) {
        if (disposable != null) {
            disposable.Dispose();
        }
    }
}
