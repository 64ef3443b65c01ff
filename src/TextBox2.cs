using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// A one-line text field drawn with sprites: a background, the text (InputDisplay) and a caret.
/// A click on it gives it the keyboard; Enter commits the text, Escape or a click elsewhere lets
/// the keyboard go. InputDisplay.Text is the text itself, so callers may read or write either it
/// or Text.
/// </summary>
internal class TextBox2 : IDisposable
{
    internal delegate void SelectionChangedHandler(TextBox2 sender, bool changed);

    /// <summary>
    /// The box that has the keyboard, if any.
    /// </summary>
    internal static TextBox2 Active;

    /// <summary>
    /// Raised with false when the text changes while typing (unless NotificationOnUpdateOnly),
    /// and with true when it is committed.
    /// </summary>
    internal event SelectionChangedHandler OnChange;

    /// <summary>
    /// Raised when the box lets the keyboard go: true when Enter committed the text.
    /// </summary>
    internal event SelectionChangedHandler Committed;

    /// <summary>
    /// Raised (with true) when the box takes the keyboard.
    /// </summary>
    internal event SelectionChangedHandler Focused;

    /// <summary>
    /// The background, the text and the caret, for the caller to add to its sprite manager.
    /// </summary>
    internal readonly List<AnimatedSprite2> Sprites = new List<AnimatedSprite2>();

    internal readonly TextSprite InputDisplay;

    /// <summary>
    /// The text the box was made with.
    /// </summary>
    internal readonly string DefaultText;

    /// <summary>
    /// The most characters the text may hold; 0 for no limit.
    /// </summary>
    internal int MaxLength;

    /// <summary>
    /// OnChange is raised only when the text is committed, not for each key.
    /// </summary>
    internal bool NotificationOnUpdateOnly;

    /// <summary>
    /// Taking the keyboard empties the box.
    /// </summary>
    internal bool ClearOnFocus = true;

    /// <summary>
    /// While false the box cannot take the keyboard.
    /// </summary>
    internal bool IsAcceptingInput = true;

    private readonly AnimatedSprite2 background;
    private readonly AnimatedSprite2 caret;
    private readonly InputState.TextInput input = new InputState.TextInput();
    private readonly float height;
    private bool hasFocus;
    private bool keepsFocus;
    private bool disposed;

    internal TextBox2(string text, float size, Vector2 position, float width, float depth)
    {
        DefaultText = text ?? string.Empty;
        height = size * 1.25f;

        background = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, depth, true, new Color(0, 0, 0, 120));
        background.Scale = new Vector2(width, height) * 1.6f;
        background.isCulledOnScreen = true;
        background.hasAnimations = true;
        background.isActive = true;
        background.Completed += OnClicked;

        InputDisplay = new TextSprite(DefaultText, size, position, new Vector2(width, 0f), depth + 0.0001f, true, Color.White, false);
        InputDisplay.hasAnimations = true;
        InputDisplay.isActive = true;
        InputDisplay.Completed += OnClicked;

        caret = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, depth + 0.0002f, true, Color.White);
        caret.Scale = new Vector2(1f, height) * 1.6f;
        caret.Opacity = 0f;

        Sprites.Add(background);
        Sprites.Add(InputDisplay);
        Sprites.Add(caret);

        KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(OnKeyPressed);
        InputManager.OnClick += OnAnyClick;
    }

    internal string Text
    {
        get { return InputDisplay.Text ?? string.Empty; }
        set
        {
            InputDisplay.Text = value ?? string.Empty;
            PlaceCaret(InputDisplay.Text.Length);
        }
    }

    internal Color BackgroundColour
    {
        get { return background.Colour; }
        set { background.Colour = value; }
    }

    /// <summary>
    /// Gives the box the keyboard (true) or takes it away without committing (false).
    /// </summary>
    internal void SetActive(bool active)
    {
        if (active == hasFocus)
            return;
        if (active)
        {
            if (!IsAcceptingInput)
                return;
            if (Active != null && Active != this)
                Active.SetActive(false);
            Active = this;
            hasFocus = true;
            if (ClearOnFocus)
                Text = string.Empty;
            PlaceCaret(Text.Length);
            caret.Opacity = 1f;
        }
        else
        {
            hasFocus = false;
            keepsFocus = false;
            if (Active == this)
                Active = null;
            caret.Opacity = 0f;
        }
        if (active && Focused != null)
            Focused(this, true);
    }

    /// <summary>
    /// Gives the box the keyboard until it is committed: clicks elsewhere do not take it away.
    /// </summary>
    internal void ReceiveAllKeys()
    {
        bool clear = ClearOnFocus;
        ClearOnFocus = false;
        SetActive(true);
        ClearOnFocus = clear;
        keepsFocus = hasFocus;
    }

    /// <summary>
    /// Takes the keyboard away without committing the text.
    /// </summary>
    internal void Deselect()
    {
        SetActive(false);
    }

    public void Dispose()
    {
        if (disposed)
            return;
        disposed = true;
        if (Active == this)
            Active = null;
        KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(OnKeyPressed);
        InputManager.OnClick -= OnAnyClick;
        background.Completed -= OnClicked;
        InputDisplay.Completed -= OnClicked;
    }

    private void OnClicked(object sender, EventArgs e)
    {
        SetActive(true);
    }

    /// <summary>
    /// A click away from the box lets the keyboard go, as Escape does.
    /// </summary>
    private void OnAnyClick(object sender, EventArgs e)
    {
        if (!hasFocus || keepsFocus)
            return;
        if (IsUnderCursor())
            return;
        Leave(false);
    }

    // Where the box and its text are drawn, as the sprites' click finds them.
    private bool IsUnderCursor()
    {
        return background.BlendMode.Contains(InputManager.CursorPosition) || InputDisplay.BlendMode.Contains(InputManager.CursorPosition);
    }

    private void OnKeyPressed(object sender, Keys key, bool first)
    {
        if (!hasFocus)
            return;

        switch (key)
        {
            case Keys.Enter:
                if (!first)
                    return;
                if (OnChange != null)
                    OnChange(this, true);
                if (Committed != null)
                    Committed(this, true);
                if (!keepsFocus)
                    SetActive(false);
                return;
            case Keys.Escape:
                if (first && !keepsFocus)
                    Leave(false);
                return;
        }

        string before = Text;
        input.Text = before;
        input.SelectionStart = Math.Min(input.SelectionStart, before.Length);
        input.Type(key, KeyboardHandler.ShiftPressed);
        if (MaxLength > 0 && input.Text.Length > MaxLength)
        {
            input.Text = input.Text.Substring(0, MaxLength);
            input.SelectionStart = Math.Min(input.SelectionStart, MaxLength);
        }

        if (input.Text != before)
        {
            InputDisplay.Text = input.Text;
            if (!NotificationOnUpdateOnly && OnChange != null)
                OnChange(this, false);
        }
        PlaceCaret(input.SelectionStart);
    }

    private void Leave(bool submitted)
    {
        SetActive(false);
        if (Committed != null)
            Committed(this, submitted);
    }

    private void PlaceCaret(int index)
    {
        input.SelectionStart = index;
        input.SelectionLength = 0;
        float x = index > 0 ? InputDisplay.MeasureText(0, index).X : 0f;
        caret.Position = InputDisplay.Position + new Vector2(x, 0f);
        caret.InitialPosition = InputDisplay.InitialPosition + new Vector2(x, 0f);
    }
}
