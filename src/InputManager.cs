using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

/// <summary>
/// Reads the mouse and the keyboard once a frame (Update) and raises the mouse's events: click,
/// click up, double click, drag, end of drag, wheel and movement. Positions are window pixels;
/// screens turn them into their own coordinates through GameHost.
/// </summary>
internal static class InputManager
{
    /// <summary>
    /// A cursor position in whole pixels that reads as a Point or as a Vector2.
    /// </summary>
    internal struct MousePoint : IEquatable<MousePoint>
    {
        internal int X;
        internal int Y;

        internal MousePoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public static implicit operator Point(MousePoint p)
        {
            return new Point(p.X, p.Y);
        }

        public static implicit operator Vector2(MousePoint p)
        {
            return new Vector2(p.X, p.Y);
        }

        public static implicit operator MousePoint(Point p)
        {
            return new MousePoint(p.X, p.Y);
        }

        public static bool operator ==(MousePoint a, MousePoint b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(MousePoint a, MousePoint b)
        {
            return !(a == b);
        }

        public bool Equals(MousePoint other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is MousePoint && this == (MousePoint)obj;
        }

        public override int GetHashCode()
        {
            return X * 65536 + Y;
        }
    }

    /// <summary>
    /// Two clicks of the same button within this many milliseconds make a double click.
    /// </summary>
    private const int DoubleClickTime = 300;

    /// <summary>
    /// A held button becomes a drag once the cursor has moved this many pixels.
    /// </summary>
    private const float DragThreshold = 4;

    internal static event EventHandler OnClick;
    internal static event EventHandler OnClickUp;
    internal static event EventHandler OnDoubleClick;
    internal static event EventHandler OnDrag;
    internal static event EventHandler OnEndDrag;
    internal static event EventHandler OnWheelUp;
    internal static event EventHandler OnWheelDown;
    internal static event EventHandler MouseMoved;

    /// <summary>
    /// Raised at the end of every Update, after all the other events of the frame.
    /// </summary>
    internal static event EventHandler FrameUpdated;

    /// <summary>
    /// The cursor in window pixels.
    /// </summary>
    internal static Vector2 CursorPosition;

    /// <summary>
    /// The cursor in whole window pixels. Setting it moves the position the game works with until
    /// the next frame reads the mouse again.
    /// </summary>
    internal static MousePoint MousePosition;

    /// <summary>
    /// Where the cursor was when a button last went down.
    /// </summary>
    internal static Vector2 ClickPosition;

    internal static Vector2 DragStartPosition;
    internal static Vector2 DragCurrentPosition;

    /// <summary>
    /// The buttons held now, the frame before, and those that went down this frame.
    /// </summary>
    internal static MouseButtons Buttons;
    internal static MouseButtons LastButtons;
    internal static MouseButtons DownButtons;

    /// <summary>
    /// The button of the last click.
    /// </summary>
    internal static MouseButtons ClickedButton;

    internal static bool LeftButtonDown;

    /// <summary>
    /// The replay's frame read this frame; null when the input is live.
    /// </summary>
    internal static osu_common.Bancho.Objects.bReplayFrame ReplayFrame;

    /// <summary>
    /// Set while a held button has moved the cursor far enough to count as a drag.
    /// </summary>
    internal static bool IsDragging;

    /// <summary>
    /// A handler of the wheel sets this to keep the wheel event from the handlers after it; it is
    /// cleared every frame.
    /// </summary>
    internal static bool WheelHandled;

    /// <summary>
    /// Whether input may count as a hit: the game's window has the focus.
    /// </summary>
    internal static bool HitAllowed;

    internal static bool IsInWindow;

    internal static bool AnyButtonDown
    {
        get { return Buttons != MouseButtons.None; }
    }

    /// <summary>
    /// A button is held: true from the frame of a click (when OnClick is raised) until it is let go.
    /// </summary>
    internal static bool IsHolding
    {
        get { return AnyButtonDown; }
    }

    internal static bool IsCursorVisible
    {
        get { return IsInWindow; }
    }

    private static int lastWheel;
    private static bool firstFrame = true;
    private static long lastClickTime = -DoubleClickTime;
    private static MouseButtons lastClickButton;
    private static MouseButtons lastMouseButtons;
    private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

    /// <summary>
    /// Reads the mouse and the keyboard and raises their events. GameHost calls it once a frame,
    /// before the screens update.
    /// </summary>
    internal static void Update()
    {
        // A click is handled by one sprite a frame; a hit registered in the last frame still
        // blocks the hover of other sprites in this one.
        SpriteManager3.ClickHandled = false;
        SpriteManager3.SaveHitState();
        SpriteManager3.HitRegistered = false;
        MouseState mouse = Mouse.GetState();
        Vector2 position = new Vector2(mouse.X, mouse.Y);
        bool moved = position != CursorPosition;
        CursorPosition = position;
        MousePosition = new MousePoint(mouse.X, mouse.Y);

        Microsoft.Xna.Framework.Rectangle client = GameHost.Instance.Window.ClientBounds;
        IsInWindow = mouse.X >= 0 && mouse.Y >= 0 && mouse.X < client.Width && mouse.Y < client.Height;
        // A replay (a watched play among them) is judged whether or not the window has the focus.
        HitAllowed = Game.IsActive || InputState.ReplayMode;

        LastButtons = Buttons;
        Buttons = MouseButtons.None;
        if (mouse.LeftButton == ButtonState.Pressed)
            Buttons |= MouseButtons.Left;
        if (mouse.RightButton == ButtonState.Pressed)
            Buttons |= MouseButtons.Right;
        if (mouse.MiddleButton == ButtonState.Pressed)
            Buttons |= MouseButtons.Middle;
        if (mouse.XButton1 == ButtonState.Pressed)
            Buttons |= MouseButtons.XButton1;
        if (mouse.XButton2 == ButtonState.Pressed)
            Buttons |= MouseButtons.XButton2;
        KeyboardHandler.Update();
        // In play the two keys of the standard mode are its buttons too.
        if (GameHost.CurrentMode == GameMode.Play && GameplayComponent.PlayMode2 == osu_common.PlayModes.Osu)
        {
            if (InputState.LeftKeyDown)
                Buttons |= MouseButtons.Left;
            if (InputState.RightKeyDown)
                Buttons |= MouseButtons.Right;
        }
        // During a replay its frames move the game's cursor and press its buttons; the mouse still
        // points at and clicks the screen's own buttons.
        MouseButtons mouseButtons = Buttons;
        ReplayFrame = null;
        if (InputState.ReplayMode && GameHost.CurrentMode == GameMode.Play)
            ReadReplay();
        DownButtons = Buttons & ~LastButtons;
        MouseButtons clicked = mouseButtons & ~lastMouseButtons;
        MouseButtons upButtons = lastMouseButtons & ~mouseButtons;
        lastMouseButtons = mouseButtons;
        LeftButtonDown = (Buttons & MouseButtons.Left) != 0;

        int wheelDelta = firstFrame ? 0 : mouse.ScrollWheelValue - lastWheel;
        lastWheel = mouse.ScrollWheelValue;
        firstFrame = false;
        WheelHandled = false;

        if (moved)
            Raise(MouseMoved);

        if (clicked != MouseButtons.None)
        {
            ClickedButton = (clicked & MouseButtons.Left) != 0 ? MouseButtons.Left
                : (clicked & MouseButtons.Right) != 0 ? MouseButtons.Right : clicked;
            ClickPosition = position;
            DragStartPosition = position;
            DragCurrentPosition = position;
            long now = clock.ElapsedMilliseconds;
            bool doubleClick = ClickedButton == lastClickButton && now - lastClickTime < DoubleClickTime;
            lastClickTime = doubleClick ? -DoubleClickTime : now;
            lastClickButton = ClickedButton;
            Raise(OnClick);
            if (doubleClick)
                Raise(OnDoubleClick);
        }
        else if (mouseButtons != MouseButtons.None)
        {
            DragCurrentPosition = position;
            if (!IsDragging && Vector2.Distance(DragStartPosition, position) >= DragThreshold)
                IsDragging = true;
            if (IsDragging && moved)
                Raise(OnDrag);
        }

        if (upButtons != MouseButtons.None && mouseButtons == MouseButtons.None)
        {
            Raise(OnClickUp);
            if (IsDragging)
            {
                IsDragging = false;
                Raise(OnEndDrag);
            }
        }

        // One event per notch of 120.
        for (int notches = wheelDelta / 120; notches != 0; notches -= Math.Sign(notches))
            RaiseWheel(notches > 0 ? OnWheelUp : OnWheelDown);

        Raise(FrameUpdated);
    }

    private static bool buffering;

    /// <summary>
    /// During a replay (autoplay among them) the game's cursor (MousePosition) and buttons come from
    /// the replay's frame that the song has reached, in field coordinates, instead of the mouse.
    /// </summary>
    private static void ReadReplay()
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        // A watched play holds its song while the frames received so far end before it, until
        // more come or the player's play has ended. The pause menu holds the song itself.
        if (!GameplayComponent.IsAudioReset)
        {
            System.Collections.Generic.List<osu_common.Bancho.Objects.bReplayFrame> received = InputState.ReplayScore == null ? null : InputState.ReplayScore.ReplayFrames;
            bool waiting = InputState.ReplayStreaming && InputState.ReplayScore != null && !InputState.ReplayEnded
                && (received == null || received.Count == 0 || received[received.Count - 1].time < time);
            if (waiting && AudioEngine.IsPlaying(AudioEngine.AudioStream))
            {
                AudioEngine.Pause();
                buffering = true;
            }
            else if (!waiting && buffering)
            {
                AudioEngine.Play();
                buffering = false;
            }
        }
        if (!InputState.HasFullInput)
            return;
        System.Collections.Generic.List<osu_common.Bancho.Objects.bReplayFrame> frames = InputState.ReplayScore.ReplayFrames;
        if (InputState.ReplayFrameIndex >= frames.Count)
            InputState.ReplayFrameIndex = 0;
        while (InputState.ReplayFrameIndex + 1 < frames.Count && frames[InputState.ReplayFrameIndex + 1].time <= time)
        {
            InputState.ReplayFrameIndex++;
            // A press is not passed over: this frame reads it, and the next frame the frames after it.
            // The key mode keeps its columns' keys as the bits of the cursor's x.
            osu_common.Bancho.Objects.bReplayFrame pressed = frames[InputState.ReplayFrameIndex], previous = frames[InputState.ReplayFrameIndex - 1];
            if ((pressed.buttonState & ~previous.buttonState) != 0 || GameplayComponent.PlayMode2 == osu_common.PlayModes.OsuMania && ((int)pressed.mouseX & ~(int)previous.mouseX) != 0)
            {
                // It is judged at its own time, not at the later one the song has reached.
                AudioEngine.HoldTime(pressed.time);
                break;
            }
        }
        osu_common.Bancho.Objects.bReplayFrame frame = frames[InputState.ReplayFrameIndex];
        ReplayFrame = frame;
        Vector2 screen = GameHost.FieldToScreen(new Vector2(frame.mouseX, frame.mouseY));
        MousePosition = new MousePoint((int)screen.X, (int)screen.Y);
        Buttons = MouseButtons.None;
        if ((frame.buttonState & (osu_common.Bancho.Objects.pButtonState.Left1 | osu_common.Bancho.Objects.pButtonState.Left2)) != 0)
            Buttons |= MouseButtons.Left;
        if ((frame.buttonState & (osu_common.Bancho.Objects.pButtonState.Right1 | osu_common.Bancho.Objects.pButtonState.Right2)) != 0)
            Buttons |= MouseButtons.Right;
    }

    private static void Raise(EventHandler handler)
    {
        if (handler != null)
            handler(null, EventArgs.Empty);
    }

    /// <summary>
    /// The wheel goes to its handlers in the order they subscribed, until one sets WheelHandled.
    /// </summary>
    private static void RaiseWheel(EventHandler handler)
    {
        WheelHandled = false;
        if (handler == null)
            return;
        foreach (EventHandler h in handler.GetInvocationList())
        {
            h(null, EventArgs.Empty);
            if (WheelHandled)
                break;
        }
    }
}
