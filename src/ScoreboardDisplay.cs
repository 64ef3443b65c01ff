using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// How a ScoreColumn shows on screen: the opacity of its layer, a title above its entries and,
/// on the ranking screens, scrolling its entries with the mouse wheel.
/// </summary>
internal class ScoreboardDisplay
{
    private readonly ScoreColumn column;
    private TextSprite title;
    private bool allowScroll;

    /// <summary>
    /// While set, Visible stays true.
    /// </summary>
    internal bool AlwaysVisible;

    internal ScoreboardDisplay(ScoreColumn column)
    {
        this.column = column;
    }

    internal float Alpha
    {
        get { return column.container.Alpha; }
        set { column.container.Alpha = value; }
    }

    internal bool Visible
    {
        get { return column.container.Alpha > 0; }
        set
        {
            if (!value && AlwaysVisible)
                return;
            column.container.Alpha = value ? 1f : 0f;
        }
    }

    /// <summary>
    /// Lets the mouse wheel move the entries up and down by a row.
    /// </summary>
    internal bool AllowScroll
    {
        get { return allowScroll; }
        set
        {
            if (value == allowScroll)
                return;
            allowScroll = value;
            if (value)
            {
                InputManager.OnWheelUp += OnWheelUp;
                InputManager.OnWheelDown += OnWheelDown;
            }
            else
            {
                InputManager.OnWheelUp -= OnWheelUp;
                InputManager.OnWheelDown -= OnWheelDown;
            }
        }
    }

    /// <summary>
    /// Shows text in bold one row above the first entry, in place of the previous title.
    /// </summary>
    internal void SetTitle(string text)
    {
        if (title != null)
            column.container.RemoveSprite(title);
        title = new TextSprite(text, 14f, column.Origin - column.ItemSpacing, 1f, true, Color.White);
        title.TextBold = true;
        column.container.AddSprite(title);
    }

    /// <summary>
    /// Stops listening to the wheel.
    /// </summary>
    internal void Detach()
    {
        AllowScroll = false;
    }

    private void OnWheelUp(object sender, EventArgs e)
    {
        Scroll(1);
    }

    private void OnWheelDown(object sender, EventArgs e)
    {
        Scroll(-1);
    }

    private void Scroll(int rows)
    {
        if (InputManager.WheelHandled || column.Items.Count == 0)
            return;
        column.Origin += column.ItemSpacing * rows;
        column.LayoutItems(false);
        InputManager.WheelHandled = true;
    }
}
