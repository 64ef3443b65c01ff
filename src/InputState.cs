using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using osu.Input;
using osu_common.Bancho.Objects;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
using Keys = Microsoft.Xna.Framework.Input.Keys;

/// <summary>
/// The input of play as the game sees it: the two buttons (a mouse button or its bound key), the
/// drum and column keys, the replay being watched, and the text typed into the chat box.
/// </summary>
internal static class InputState
{
    /// <summary>
    /// The text being typed, with its caret and selection.
    /// </summary>
    internal sealed class TextInput
    {
        internal string Text = "";
        internal int SelectionStart;
        internal int SelectionLength;

        /// <summary>
        /// Whether Caps Lock is on, and the game time it last changed at.
        /// </summary>
        internal bool CapsLock;
        internal int CapsLockTime;

        /// <summary>
        /// Returns whether the key types or edits (a key that does not is left to the others).
        /// </summary>
        internal bool Type(Keys key, bool shift)
        {
            ClampSelection();
            switch (key)
            {
                case Keys.Back:
                    if (SelectionLength > 0)
                        DeleteSelection();
                    else if (SelectionStart > 0)
                    {
                        Text = Text.Remove(SelectionStart - 1, 1);
                        SelectionStart--;
                    }
                    return true;
                case Keys.Delete:
                    if (SelectionLength > 0)
                        DeleteSelection();
                    else if (SelectionStart < Text.Length)
                        Text = Text.Remove(SelectionStart, 1);
                    return true;
                case Keys.Left:
                    SelectionStart = System.Math.Max(0, SelectionStart - 1);
                    SelectionLength = 0;
                    return true;
                case Keys.Right:
                    SelectionStart = System.Math.Min(Text.Length, SelectionStart + SelectionLength + 1);
                    SelectionLength = 0;
                    return true;
                case Keys.Home:
                    SelectionStart = 0;
                    SelectionLength = 0;
                    return true;
                case Keys.End:
                    SelectionStart = Text.Length;
                    SelectionLength = 0;
                    return true;
            }

            char c = ToChar(key, shift, CapsLock);
            if (c == '\0')
                return false;
            DeleteSelection();
            Text = Text.Insert(SelectionStart, c.ToString());
            SelectionStart++;
            return true;
        }

        private void DeleteSelection()
        {
            Text = Text.Remove(SelectionStart, SelectionLength);
            SelectionLength = 0;
        }

        private void ClampSelection()
        {
            SelectionStart = System.Math.Max(0, System.Math.Min(SelectionStart, Text.Length));
            SelectionLength = System.Math.Max(0, System.Math.Min(SelectionLength, Text.Length - SelectionStart));
        }
    }

    internal static readonly TextInput ChatBox = new TextInput();

    /// <summary>
    /// Every character typed since the last Clear.
    /// </summary>
    internal static readonly StringBuilder TypedCharacters = new StringBuilder();

    internal static readonly List<InputHandler> Handlers = new List<InputHandler>();

    /// <summary>
    /// The cursor sprite of play.
    /// </summary>
    internal static AnimatedSprite2 CursorSprite;

    /// <summary>
    /// The field the chat overlay's sprites are laid out in.
    /// </summary>
    internal static FieldType DefaultMode = FieldType.Standard;

    #region Replay

    /// <summary>
    /// The play on screen is a replay (or autoplay), not the player's own input.
    /// </summary>
    internal static bool ReplayMode;

    internal static Score ReplayScore;
    /// <summary>
    /// The replay that plays: ReplayScore under the name the play's start uses.
    /// </summary>
    internal static Score CurrentReplay
    {
        get { return ReplayScore; }
        set { ReplayScore = value; }
    }
    /// <summary>
    /// The score of the play that runs (or last ran).
    /// </summary>
    internal static Score CurrentScore
    {
        get { return GameplayComponent.ActiveMods; }
    }
    /// <summary>
    /// A stored score chosen in song selection: the results screen shows it as a replay's score.
    /// </summary>
    internal static Score SelectedScore
    {
        get { return ReplayScore; }
        set { ReplayScore = value; }
    }
    internal static bool ScoreRequested
    {
        get { return ReplayMode; }
        set { ReplayMode = value; }
    }

    /// <summary>
    /// The frame of the replay that playback has reached.
    /// </summary>
    internal static int ReplayFrameIndex;

    internal static int ReplayStartTime;
    internal static int ReplayEndTime;
    internal static bool ReplayEnded;
    internal static bool ReplayStreaming;
    internal static int BufferTime;
    internal static bool AllowReplayInput;
    /// <summary>
    /// The replay carries the input of its play (its frames), which is judged again as it plays.
    /// </summary>
    internal static bool HasFullInput
    {
        get { return ReplayScore != null && ReplayScore.ReplayFrames != null && ReplayScore.ReplayFrames.Count > 0; }
    }
    internal static bool CanFail;
    internal static bool IsSeeking;
    internal static bool IsSpectating;
    internal static bool IsSpectatorReplay;
    internal static bool SpeedOverride;
    internal static bool AllowSpeedOverrideKey;

    /// <summary>
    /// Playback starts again from the replay's first frame.
    /// </summary>
    internal static void ResetReplay()
    {
        ReplayFrameIndex = 0;
        ReplayEnded = false;
    }

    #endregion

    #region State of play

    internal static bool IsPaused;
    internal static bool IsHostPaused;
    internal static bool IsBlocked;
    internal static bool IsOnline;
    internal static bool IsSilent;
    internal static bool IsChatCompact;
    internal static bool ChatForced;
    internal static bool InputLocked;
    internal static bool KeyboardDisabled;
    internal static bool MouseButtonsDisabled;
    internal static bool MouseHandled;
    internal static bool LeftButtonPressed;
    internal static bool RightButtonPressed;
    internal static int LastButton;
    internal static bool UseModKeyCount;
    internal static bool DeTWBTB7m4K0RNox_wFxHR0;
    internal static bool Dp39tDR091528ZBpLQwD4nY;
    internal static bool WkVPg5JymtgGvATjpAhzeaeB2sAfx1IjZF8JdCELm1S8;
    internal static bool bie;
    internal static bool bht;
    internal static bool bhz;
    internal static bool bic;
    internal static bool roJBphNsTpZrrwEH2o1AoU3T05u6yPpu6xdLhNDmYq56;

    /// <summary>
    /// The drum parts hit by the last large hit: the centre (kAwl…, k2eL…) and the rim (bid,
    /// bif), left and right.
    /// </summary>
    internal static bool LeftCentreHit;
    internal static bool RightCentreHit;
    internal static bool bid;
    internal static bool bif;

    /// <summary>
    /// The column keys of the key mode, this frame (vywX…) and the frame before (qZCd…), in the
    /// order of ColumnLayout.ColumnKeys.
    /// </summary>
    internal static bool[] ColumnKeysDown = new bool[0];
    internal static bool[] LastColumnKeysDown = new bool[0];

    internal static bool GameActive
    {
        get { return Game.IsActive; }
    }

    /// <summary>
    /// The chat box has the keyboard: keys type into it.
    /// </summary>
    internal static bool TextInputActive
    {
        get { return ChatComponent.IsChatActive; }
    }

    #endregion

    #region Buttons and keys

    /// <summary>
    /// A button is down when its mouse button is (unless the mouse buttons are disabled in play)
    /// or its bound key is.
    /// </summary>
    internal static ButtonState LeftButton
    {
        get { return State(MouseDown(MouseButtons.Left, InputManager.Buttons) || LeftKeyDown); }
    }

    internal static ButtonState RightButton
    {
        get { return State(MouseDown(MouseButtons.Right, InputManager.Buttons) || RightKeyDown); }
    }

    internal static ButtonState LastLeftButton
    {
        get { return State(MouseDown(MouseButtons.Left, InputManager.LastButtons) || KeyboardHandler.WasKeyDown(KeyBindings.GetKey(Bindings.OsuLeft))); }
    }

    internal static ButtonState LastRightButton
    {
        get { return State(MouseDown(MouseButtons.Right, InputManager.LastButtons) || KeyboardHandler.WasKeyDown(KeyBindings.GetKey(Bindings.OsuRight))); }
    }

    internal static bool LeftKeyDown
    {
        get { return KeyDown(Bindings.OsuLeft); }
    }

    internal static bool RightKeyDown
    {
        get { return KeyDown(Bindings.OsuRight); }
    }

    /// <summary>
    /// The drum's keys as a replay keeps them (Left1 and Left2 the centre's left and right, Right1
    /// and Right2 the rim's), this frame and the frame before: the replay's frame while one plays,
    /// else the keys bound for the drum mode.
    /// </summary>
    internal static pButtonState DrumButtons;
    internal static pButtonState LastDrumButtons;

    internal static bool LeftCentreDown
    {
        get { return (DrumButtons & pButtonState.Left1) != 0; }
    }

    internal static bool RightCentreDown
    {
        get { return (DrumButtons & pButtonState.Left2) != 0; }
    }

    internal static bool LeftRimDown
    {
        get { return (DrumButtons & pButtonState.Right1) != 0; }
    }

    internal static bool RightRimDown
    {
        get { return (DrumButtons & pButtonState.Right2) != 0; }
    }

    internal static bool LeftCentrePressed
    {
        get { return (DrumButtons & ~LastDrumButtons & pButtonState.Left1) != 0; }
    }

    internal static bool RightCentrePressed
    {
        get { return (DrumButtons & ~LastDrumButtons & pButtonState.Left2) != 0; }
    }

    internal static bool LeftRimPressed
    {
        get { return (DrumButtons & ~LastDrumButtons & pButtonState.Right1) != 0; }
    }

    internal static bool RightRimPressed
    {
        get { return (DrumButtons & ~LastDrumButtons & pButtonState.Right2) != 0; }
    }

    private static bool MouseDown(MouseButtons button, MouseButtons buttons)
    {
        if (ConfigManager.DisableMouseButtons && GameHost.CurrentMode == GameMode.Play)
            return false;
        return (buttons & button) != 0;
    }

    private static bool KeyDown(Bindings binding)
    {
        Keys key = KeyBindings.GetKey(binding);
        return key != Keys.None && KeyboardHandler.IsKeyDown(key);
    }

    private static pButtonState DrumKey(Bindings binding, pButtonState button)
    {
        return KeyDown(binding) ? button : pButtonState.None;
    }

    private static ButtonState State(bool down)
    {
        return down ? ButtonState.Pressed : ButtonState.Released;
    }

    #endregion

    static InputState()
    {
        InputManager.FrameUpdated += OnFrameUpdated;
        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(OnKeyPressed);
    }

    internal static void AddHandler(InputHandler handler)
    {
        Handlers.Add(handler);
    }

    internal static void SetChatText(string text)
    {
        ChatBox.Text = text ?? "";
        ChatBox.SelectionStart = ChatBox.Text.Length;
        ChatBox.SelectionLength = 0;
    }

    private static void OnFrameUpdated(object sender, System.EventArgs e)
    {
        foreach (InputHandler handler in Handlers.ToArray())
            handler.Update();

        LastDrumButtons = DrumButtons;
        bReplayFrame frame = InputManager.ReplayFrame;
        DrumButtons = frame != null ? frame.buttonState : (DrumKey(Bindings.TaikoInnerLeft, pButtonState.Left1) | DrumKey(Bindings.TaikoInnerRight, pButtonState.Left2)
            | DrumKey(Bindings.TaikoOuterLeft, pButtonState.Right1) | DrumKey(Bindings.TaikoOuterRight, pButtonState.Right2));

        Keys[] columns = ColumnLayout.ColumnKeys;
        if (ColumnKeysDown.Length != columns.Length)
        {
            ColumnKeysDown = new bool[columns.Length];
            LastColumnKeysDown = new bool[columns.Length];
        }
        for (int i = 0; i < columns.Length; i++)
        {
            LastColumnKeysDown[i] = ColumnKeysDown[i];
            ColumnKeysDown[i] = frame != null ? ((int)frame.mouseX & ColumnLayout.PowerOfTwo(i)) != 0 : columns[i] != Keys.None && KeyboardHandler.IsKeyDown(columns[i]);
        }

        bool capsLock = CapsLockOn();
        if (capsLock != ChatBox.CapsLock)
        {
            ChatBox.CapsLock = capsLock;
            ChatBox.CapsLockTime = GameHost.Time;
        }
    }

    private static void OnKeyPressed(object sender, Keys key, bool first)
    {
        bool shift = KeyboardHandler.ShiftPressed;
        char c = ToChar(key, shift, ChatBox.CapsLock);
        if (c != '\0')
            TypedCharacters.Append(c);
    }

    /// <summary>
    /// While the chat box has the keyboard, a key that types goes into it (and no further).
    /// </summary>
    internal static bool TypeIntoChatBox(Keys key)
    {
        return TextInputActive && !KeyboardHandler.ControlPressed && !KeyboardHandler.AltPressed && ChatBox.Type(key, KeyboardHandler.ShiftPressed);
    }

    private static bool CapsLockOn()
    {
        try
        {
            return Control.IsKeyLocked(System.Windows.Forms.Keys.CapsLock);
        }
        catch (System.NotImplementedException)
        {
            return false;
        }
    }

    private const string ShiftedDigits = ")!@#$%^&*(";

    /// <summary>
    /// The character a key types on a US keyboard, or '\0'.
    /// </summary>
    private static char ToChar(Keys key, bool shift, bool capsLock)
    {
        if (key >= Keys.A && key <= Keys.Z)
        {
            char letter = (char)('a' + (key - Keys.A));
            return shift != capsLock ? char.ToUpperInvariant(letter) : letter;
        }
        if (key >= Keys.D0 && key <= Keys.D9)
            return shift ? ShiftedDigits[key - Keys.D0] : (char)('0' + (key - Keys.D0));
        if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
            return (char)('0' + (key - Keys.NumPad0));
        switch (key)
        {
            case Keys.Space: return ' ';
            case Keys.OemSemicolon: return shift ? ':' : ';';
            case Keys.OemPlus: return shift ? '+' : '=';
            case Keys.OemComma: return shift ? '<' : ',';
            case Keys.OemMinus: return shift ? '_' : '-';
            case Keys.OemPeriod: return shift ? '>' : '.';
            case Keys.OemQuestion: return shift ? '?' : '/';
            case Keys.OemTilde: return shift ? '~' : '`';
            case Keys.OemOpenBrackets: return shift ? '{' : '[';
            case Keys.OemCloseBrackets: return shift ? '}' : ']';
            case Keys.OemPipe: return shift ? '|' : '\\';
            case Keys.OemQuotes: return shift ? '"' : '\'';
            case Keys.Multiply: return '*';
            case Keys.Add: return '+';
            case Keys.Subtract: return '-';
            case Keys.Decimal: return '.';
            case Keys.Divide: return '/';
            default: return '\0';
        }
    }
}
