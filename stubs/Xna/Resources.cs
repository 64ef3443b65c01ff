// Stand-in for XNA 3.1's graphics resources (Microsoft.Xna.Framework.Graphics), not the real
// engine: textures know their size (System.Drawing reads an image file's) and keep the data set on
// them; render targets, sprite batches, effects and buffers keep the state they are given and
// draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Disposing only sets the flag and nothing here checks it, so a disposed texture or batch
        /// goes on working; XNA releases the resource.
        /// </summary>
        public void Dispose() => IsDisposed = true;
    }

    public enum TextureUsage { None = 0 }

    public class Texture2D : GraphicsResource
    {
        private byte[] data;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The level count, usage and format are dropped, and pixel data is always sized at four
        /// bytes a pixel; XNA builds the texture to that description.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : this(graphicsDevice, width, height) { }

        public int Width { get; }
        public int Height { get; }

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename)
        {
            using (var stream = File.OpenRead(filename))
                return FromFile(graphicsDevice, stream);
        }

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, Stream stream)
        {
            // Only the image's width and height are read and its pixels are not kept, so GetData
            // on the result gives zeros; XNA loads the image into the texture.
            using (var image = System.Drawing.Image.FromStream(stream, false, false))
                return new Texture2D(graphicsDevice, image.Width, image.Height);
        }

        /// <summary>Keeps a copy of the data's bytes; a texture starts as Width x Height zeroed 32-bit pixels.</summary>
        public void SetData<T>(T[] data) where T : struct
        {
            // Any length is accepted, unlike XNA, which rejects data whose size does not match the
            // texture: on a 10 x 10 texture, 50 uints (200 bytes) fill the first 200 bytes of a
            // 400-byte buffer, and the rest keeps zeros or what was set before.
            int size = Marshal.SizeOf(typeof(T)) * data.Length;
            if (this.data == null || this.data.Length < size)
                this.data = new byte[Math.Max(size, Width * Height * 4)];
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(pin.AddrOfPinnedObject(), this.data, 0, size); }
            finally { pin.Free(); }
        }

        public void GetData<T>(T[] data) where T : struct
        {
            if (this.data == null)
                this.data = new byte[Width * Height * 4];
            // An array longer than the stored bytes gets only that many bytes copied in, and its
            // tail keeps what it held.
            int size = Math.Min(Marshal.SizeOf(typeof(T)) * data.Length, this.data.Length);
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try { Marshal.Copy(this.data, 0, pin.AddrOfPinnedObject(), size); }
            finally { pin.Free(); }
        }
    }

    public class RenderTarget2D : GraphicsResource
    {
        private readonly GraphicsDevice graphicsDevice;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            this.graphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>A copy of the target's contents, which stay blank since nothing is drawn.</summary>
        public Texture2D GetTexture() => new Texture2D(graphicsDevice, Width, Height);
    }

    public enum SpriteBlendMode { None = 0, AlphaBlend = 1, Additive = 2 }

    public enum SpriteSortMode { Deferred = 0 }

    public enum SaveStateMode { None = 0 }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }

    /// <summary>Checks Begin/Draw/End pairing as XNA does; draws nothing.</summary>
    public class SpriteBatch : GraphicsResource
    {
        private bool begun;
        private SpriteBlendMode blendMode;
        private SpriteSortMode sortMode;
        private SaveStateMode stateMode;

        public SpriteBatch(GraphicsDevice graphicsDevice) { GraphicsDevice = graphicsDevice; }

        public GraphicsDevice GraphicsDevice { get; }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (begun)
                throw new InvalidOperationException("End must be called before Begin can be called again.");
            begun = true;
            this.blendMode = blendMode;
            this.sortMode = sortMode;
            this.stateMode = stateMode;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) => Check(texture);

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) => Check(texture);

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) => Check(texture);

        private void Check(Texture2D texture)
        {
            if (texture == null)
                throw new ArgumentNullException(nameof(texture));
            if (!begun)
                throw new InvalidOperationException("Begin must be called before Draw.");
        }

        public void End()
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called before End.");
            begun = false;
        }
    }

    /// <summary>An effect from content: parameters and techniques come into being when first asked for.</summary>
    public class Effect : GraphicsResource
    {
        internal Effect(GraphicsDevice graphicsDevice) { CurrentTechnique = Techniques[0]; }

        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
        public EffectTechniqueCollection Techniques { get; } = new EffectTechniqueCollection();
        public EffectTechnique CurrentTechnique { get; set; }

        public void Begin() { }
        public void CommitChanges() { }
        public void End() { }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool) : base(device) { }

        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public bool TextureEnabled { get; set; }
        public Texture2D Texture { get; set; }
        public bool VertexColorEnabled { get; set; }
    }

    public sealed class EffectPool { }

    public sealed class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection() { }

        /// <summary>
        /// A name not yet asked for gives a new parameter here; XNA returns null for a name the
        /// effect does not have.
        /// </summary>
        public EffectParameter this[string name] =>
            parameters.TryGetValue(name, out EffectParameter p) ? p : parameters[name] = new EffectParameter(name);
    }

    public sealed class EffectParameter
    {
        private object value;

        internal EffectParameter(string name) { Name = name; }

        public string Name { get; }

        public void SetValue(bool value) => this.value = value;
        public void SetValue(float value) => this.value = value;
        public void SetValue(Vector4 value) => this.value = value;
        public void SetValue(Matrix value) => this.value = value;
    }

    public sealed class EffectTechniqueCollection
    {
        private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection() { }

        public EffectTechnique this[int index]
        {
            get
            {
                while (techniques.Count <= index)
                    techniques.Add(new EffectTechnique(techniques.Count.ToString()));
                return techniques[index];
            }
        }

        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique = techniques.Find(t => t.Name == name);
                if (technique == null)
                    techniques.Add(technique = new EffectTechnique(name));
                return technique;
            }
        }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name) { Name = name; }

        public string Name { get; }
        public EffectPassCollection Passes { get; } = new EffectPassCollection();
    }

    public sealed class EffectPassCollection
    {
        private readonly List<EffectPass> passes = new List<EffectPass>();

        internal EffectPassCollection() { }

        public EffectPass this[int index]
        {
            get
            {
                while (passes.Count <= index)
                    passes.Add(new EffectPass());
                return passes[index];
            }
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass() { }

        public void Begin() { }
        public void End() { }
    }

    [Flags]
    public enum ResourceUsage { None = 0 }

    public enum ResourceManagementMode { Automatic = 1 }

    public enum IndexElementSize { SixteenBits = 0 }

    public class VertexBuffer : GraphicsResource
    {
        private readonly int sizeInBytes;
        private Array data;

        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage, ResourceManagementMode managementMode)
        {
            this.sizeInBytes = sizeInBytes;
        }

        /// <summary>
        /// The array is copied with no check against the buffer's size in bytes; XNA throws when
        /// the data is larger than the buffer.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct => this.data = (T[])data.Clone();
    }

    public class IndexBuffer : GraphicsResource
    {
        private readonly int sizeInBytes;
        private readonly IndexElementSize elementSize;
        private Array data;

        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, ResourceUsage usage, ResourceManagementMode managementMode, IndexElementSize elementSize)
        {
            this.sizeInBytes = sizeInBytes;
            this.elementSize = elementSize;
        }

        public void SetData<T>(T[] data) where T : struct => this.data = (T[])data.Clone();
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] elements;

        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements) { this.elements = elements; }
    }

    internal enum VertexElementUsage { Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10 }

    /// <summary>Where a vertex field lies and what it holds.</summary>
    public struct VertexElement
    {
        private readonly short offset;
        private readonly VertexElementUsage usage;

        internal VertexElement(short offset, VertexElementUsage usage)
        {
            this.offset = offset;
            this.usage = usage;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static readonly VertexElement[] VertexElements =
            { new VertexElement(0, VertexElementUsage.Position), new VertexElement(12, VertexElementUsage.Color) };

        public static int SizeInBytes => 16;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementUsage.Position), new VertexElement(12, VertexElementUsage.Normal),
            new VertexElement(24, VertexElementUsage.TextureCoordinate)
        };

        public static int SizeInBytes => 32;
    }
}
