// Stand-in for XNA 3.1's graphics device and its state types (Microsoft.Xna.Framework.Graphics),
// not the real engine: the device keeps every state it is given (viewport, presentation
// parameters, render states, render targets, buffers) and draws nothing.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class GraphicsDevice : GraphicsResource
    {
        private readonly RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        internal GraphicsDevice() { }

        public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
        public Viewport Viewport { get; set; }
        public RenderState RenderState { get; } = new RenderState();
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexStreamCollection Vertices { get; } = new VertexStreamCollection();
        public IndexBuffer Indices { get; set; }

        internal void Reset(int width, int height, bool fullScreen)
        {
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            PresentationParameters.IsFullScreen = fullScreen;
            Viewport = new Viewport { Width = width, Height = height };
        }

        /// <summary>
        /// Clearing changes nothing here, because the device keeps no pixels; XNA fills the current
        /// render target or back buffer with the color.
        /// </summary>
        public void Clear(Color color) { }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) => renderTargets[renderTargetIndex] = renderTarget;
        public RenderTarget2D GetRenderTarget(int renderTargetIndex) => renderTargets[renderTargetIndex];
        public void ResolveRenderTarget(int renderTargetIndex) { }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct { }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
    }

    public struct Viewport
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public bool SeparateAlphaBlendEnabled { get; set; }
        public Blend AlphaSourceBlend { get; set; } = Blend.One;
        public Blend AlphaDestinationBlend { get; set; } = Blend.Zero;
        public BlendFunction BlendFunction { get; set; } = BlendFunction.Add;
        public BlendFunction AlphaBlendOperation { get; set; } = BlendFunction.Add;
        public bool DepthBufferEnable { get; set; } = true;
        public bool AlphaTestEnable { get; set; }
        public CullMode CullMode { get; set; } = CullMode.CullCounterClockwiseFace;
    }

    public sealed class VertexStreamCollection
    {
        private readonly VertexStream[] streams = { new VertexStream(), new VertexStream(), new VertexStream(), new VertexStream() };

        internal VertexStreamCollection() { }

        public VertexStream this[int index] => streams[index];
    }

    public sealed class VertexStream
    {
        internal VertexStream() { }

        private VertexBuffer vertexBuffer;
        private int offsetInBytes, vertexStride;

        public void SetSource(VertexBuffer vertexBuffer, int offsetInBytes, int vertexStride)
        {
            this.vertexBuffer = vertexBuffer;
            this.offsetInBytes = offsetInBytes;
            this.vertexStride = vertexStride;
        }
    }

    public enum Blend { Zero = 1, One = 2, SourceAlpha = 5, InverseSourceAlpha = 6 }

    public enum BlendFunction { Add = 1 }

    public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }

    public enum PrimitiveType { LineStrip = 3, TriangleList = 4 }

    public enum SurfaceFormat { Color = 1 }

    public enum ImageFileFormat { Jpg = 1, Png = 3 }

    public class OutOfVideoMemoryException : Exception
    {
        public OutOfVideoMemoryException() { }
        public OutOfVideoMemoryException(string message) : base(message) { }
    }
}
