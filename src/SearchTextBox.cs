using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The search field of the list screens: it keeps the keyboard while it is shown, so typing
/// anywhere searches, and shows DefaultText greyed while nothing is typed.
/// </summary>
internal class SearchTextBox : TextBox2
{
    private readonly TextSprite hint;
    private bool isVisible = true;

    internal SearchTextBox(int size, Vector2 position, float width)
        : base(string.Empty, size, position, width, 0.95f)
    {
        ClearOnFocus = false;
        hint = new TextSprite(string.Empty, size, position, new Vector2(width, 0f), 0.9501f, true, new Color(255, 255, 255, 128), false);
        Sprites.Add(hint);
        OnChange += delegate(TextBox2 sender, bool committed)
        {
            UpdateHint();
        };
    }

    /// <summary>
    /// Shown greyed in place of the text while nothing is typed.
    /// </summary>
    internal new string DefaultText
    {
        get { return hint.Text; }
        set
        {
            hint.Text = value ?? string.Empty;
            UpdateHint();
        }
    }

    /// <summary>
    /// While shown (and accepting input) the box holds the keyboard, unless another box took it;
    /// hidden, it lets the keyboard go.
    /// </summary>
    internal bool IsVisible
    {
        get { return isVisible; }
        set
        {
            isVisible = value;
            if (value && IsAcceptingInput)
            {
                if (TextBox2.Active == null || TextBox2.Active == this)
                    ReceiveAllKeys();
            }
            else if (TextBox2.Active == this)
            {
                Deselect();
            }
        }
    }

    /// <summary>
    /// Empties the box.
    /// </summary>
    internal void ResetText()
    {
        Text = string.Empty;
        UpdateHint();
    }

    private void UpdateHint()
    {
        hint.Opacity = Text.Length == 0 ? 1f : 0f;
    }
}
