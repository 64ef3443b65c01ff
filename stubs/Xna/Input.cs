// Stand-in for XNA 3.1's input (Microsoft.Xna.Framework.Input), not the real engine: Keyboard and
// Mouse report what the game's window has received (keys down, cursor position in the client
// area, buttons, wheel), so xdotool can drive the game under Xvfb. Key values are XNA's, which
// are the Windows virtual-key codes that System.Windows.Forms.Keys also uses.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Escape = 27, Space = 32,
        PageUp = 33, PageDown = 34, End = 35, Home = 36, Left = 37, Up = 38, Right = 39, Down = 40,
        PrintScreen = 44, Insert = 45, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
        OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222,
        OemBackslash = 226
    }

    public enum ButtonState { Released = 0, Pressed = 1 }

    public struct KeyboardState
    {
        private readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys) { pressed = keys ?? new Keys[0]; }

        public bool IsKeyDown(Keys key) => pressed != null && System.Array.IndexOf(pressed, key) >= 0;
        public bool IsKeyUp(Keys key) => !IsKeyDown(key);
        public Keys[] GetPressedKeys() => pressed == null ? new Keys[0] : (Keys[])pressed.Clone();
    }

    public struct MouseState
    {
        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton, ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
        {
            X = x;
            Y = y;
            ScrollWheelValue = scrollWheel;
            LeftButton = leftButton;
            MiddleButton = middleButton;
            RightButton = rightButton;
            XButton1 = xButton1;
            XButton2 = xButton2;
        }

        public int X { get; }
        public int Y { get; }
        public int ScrollWheelValue { get; }
        public ButtonState LeftButton { get; }
        public ButtonState MiddleButton { get; }
        public ButtonState RightButton { get; }
        public ButtonState XButton1 { get; }
        public ButtonState XButton2 { get; }
    }

    public static class Keyboard
    {
        public static KeyboardState GetState() => WindowInput.Keyboard();
    }

    public static class Mouse
    {
        public static MouseState GetState() => WindowInput.Mouse();

        /// <summary>Moves the cursor to a point of the window's client area.</summary>
        public static void SetPosition(int x, int y) => WindowInput.MoveCursor(x, y);
    }

    /// <summary>What the game's window has received, from its key and mouse events.</summary>
    internal static class WindowInput
    {
        private static readonly object sync = new object();
        private static readonly HashSet<Keys> keys = new HashSet<Keys>();
        private static Form window;
        private static int x, y, wheel;
        private static MouseButtons buttons;

        internal static void Attach(Form form)
        {
            window = form;
            form.KeyDown += (sender, e) => SetKey(e.KeyCode, true);
            form.KeyUp += (sender, e) => SetKey(e.KeyCode, false);
            form.MouseMove += (sender, e) => SetMouse(e.X, e.Y, buttons, 0);
            form.MouseDown += (sender, e) => SetMouse(e.X, e.Y, buttons | e.Button, 0);
            form.MouseUp += (sender, e) => SetMouse(e.X, e.Y, buttons & ~e.Button, 0);
            form.MouseWheel += (sender, e) => SetMouse(e.X, e.Y, buttons, e.Delta);
            // Keys and buttons still held when the window loses activation read as released until
            // they are pressed again.
            form.Deactivate += (sender, e) => { lock (sync) { keys.Clear(); buttons = MouseButtons.None; } };
            // XNA reads the keyboard whatever has the focus. Mono raises no Deactivate for a dialog
            // the window opens, only LostFocus: the keys held then are let go. A child control
            // removed while it held the focus hands it back to the window, which hears the keys.
            form.LostFocus += (sender, e) => { lock (sync) keys.Clear(); };
            form.ControlRemoved += (sender, e) =>
            {
                if (e.Control.ContainsFocus)
                    form.BeginInvoke((MethodInvoker)(() => form.Focus()));
            };
        }

        private static void SetKey(System.Windows.Forms.Keys code, bool down)
        {
            Keys key;
            switch (code)
            {
                // Every Shift, Control and Alt key is reported as its left one, so a right key
                // held reads as LeftShift, LeftControl or LeftAlt; XNA tells the two sides apart.
                case System.Windows.Forms.Keys.ShiftKey: key = Keys.LeftShift; break;
                case System.Windows.Forms.Keys.ControlKey: key = Keys.LeftControl; break;
                case System.Windows.Forms.Keys.Menu: key = Keys.LeftAlt; break;
                default: key = (Keys)(int)code; break;
            }
            lock (sync)
            {
                if (down)
                    keys.Add(key);
                else
                    keys.Remove(key);
            }
        }

        private static void SetMouse(int newX, int newY, MouseButtons newButtons, int wheelDelta)
        {
            lock (sync)
            {
                x = newX;
                y = newY;
                buttons = newButtons;
                wheel += wheelDelta;
            }
        }

        internal static KeyboardState Keyboard()
        {
            lock (sync)
                return new KeyboardState(keys.ToArray());
        }

        internal static MouseState Mouse()
        {
            lock (sync)
                return new MouseState(x, y, wheel, State(MouseButtons.Left), State(MouseButtons.Middle), State(MouseButtons.Right),
                                      State(MouseButtons.XButton1), State(MouseButtons.XButton2));
        }

        private static ButtonState State(MouseButtons button) => (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;

        internal static void MoveCursor(int newX, int newY)
        {
            // Until the window has a handle, only the reported position changes and the real
            // cursor stays where it is.
            if (window != null && window.IsHandleCreated)
                Cursor.Position = window.PointToScreen(new System.Drawing.Point(newX, newY));
            lock (sync)
            {
                x = newX;
                y = newY;
            }
        }
    }
}
