// Stand-in for the OpenGL binding (class Gl, in the namespace the game's files import it from), a
// renderer binding, not a real one: like the XNA 3.1 stand-in's drawing it keeps the state it is
// given (capabilities, bound texture, blend function, colour and colour mask, matrix mode,
// viewport, pushed attribute states) and draws nothing. glGenTextures hands out increasing
// texture names.
using System.Collections.Generic;

namespace osu.Graphics.OpenGl
{
    public static class Gl
    {
        private sealed class State
        {
            public HashSet<uint> Enabled = new HashSet<uint>();
            public uint BlendSource = 1, BlendDestination;
            public float[] ClearColor = new float[4];
            public byte[] ColorMask = { 1, 1, 1, 1 };
            public byte DepthMask = 1;
            public uint DepthFunction = 513;
            public int[] Viewport = new int[4];

            public State Copy()
            {
                var copy = (State)MemberwiseClone();
                copy.Enabled = new HashSet<uint>(Enabled);
                copy.ClearColor = (float[])ClearColor.Clone();
                copy.ColorMask = (byte[])ColorMask.Clone();
                copy.Viewport = (int[])Viewport.Clone();
                return copy;
            }
        }

        private static State state = new State();
        private static readonly Stack<State> pushed = new Stack<State>();
        private static readonly Dictionary<uint, int> boundTextures = new Dictionary<uint, int>();
        private static int lastTexture;
        private static uint matrixMode = 5888, primitive;
        private static byte[] color = { 255, 255, 255, 255 };

        public static void glGenTextures(int n, int[] textures)
        {
            for (int i = 0; i < n; i++)
                textures[i] = ++lastTexture;
        }

        public static void glBindTexture(uint target, int texture) => boundTextures[target] = texture;
        public static void glTexParameteri(uint target, uint pname, int param) { }
        public static void glCopyTexImage2D(uint target, int level, uint internalFormat, int x, int y, int width, int height, int border) { }

        public static void glEnable(uint cap) => state.Enabled.Add(cap);
        public static void glDisable(uint cap) => state.Enabled.Remove(cap);

        /// <summary>Saves the whole state, whatever the mask names.</summary>
        public static void glPushAttrib(uint mask) => pushed.Push(state.Copy());

        /// <summary>
        /// An empty stack leaves the state as it is and raises no error, unlike OpenGL, which
        /// reports GL_STACK_UNDERFLOW; the matrix mode and current colour are kept outside State,
        /// so a pop never brings them back, though OpenGL restores them for GL_TRANSFORM_BIT and
        /// GL_CURRENT_BIT.
        /// </summary>
        public static void glPopAttrib()
        {
            if (pushed.Count > 0)
                state = pushed.Pop();
        }

        public static void glBlendFunc(uint sfactor, uint dfactor)
        {
            state.BlendSource = sfactor;
            state.BlendDestination = dfactor;
        }

        public static void glClearColor(float red, float green, float blue, float alpha) => state.ClearColor = new[] { red, green, blue, alpha };
        public static void glClear(uint mask) { }
        public static void glColorMask(byte red, byte green, byte blue, byte alpha) => state.ColorMask = new[] { red, green, blue, alpha };
        public static void glDepthMask(byte flag) => state.DepthMask = flag;
        public static void glDepthFunc(uint func) => state.DepthFunction = func;
        public static void glViewport(int x, int y, int width, int height) => state.Viewport = new[] { x, y, width, height };

        public static void glMatrixMode(uint mode) => matrixMode = mode;
        /// <summary>
        /// No matrix is kept, so these calls change nothing, unlike OpenGL, where they replace or
        /// multiply the current matrix of the selected mode.
        /// </summary>
        public static void glLoadIdentity() { }
        public static void glLoadMatrixf(float[] m) { }
        public static void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar) { }

        public static void glBegin(uint mode) => primitive = mode;
        public static void glEnd() => primitive = 0;

        public static void glColor3ub(byte red, byte green, byte blue) => color = new byte[] { red, green, blue, 255 };
        public static void glColor4ub(byte red, byte green, byte blue, byte alpha) => color = new[] { red, green, blue, alpha };
        public static void glTexCoord2f(float s, float t) { }
        public static void glVertex2d(double x, double y) { }
        public static void glVertex2f(float x, float y) { }
        public static void glVertex3f(float x, float y, float z) { }
    }
}
