using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A row of tabs, each an ItemButton carrying a value; clicking one selects it and raises
/// SelectionChanged with the value as sender.
/// </summary>
internal class GroupSelector
{
    /// <summary>
    /// Horizontal distance between two tabs before the extra spacing.
    /// </summary>
    private const float TabWidth = 64f;

    private readonly SpriteManager3 layer;
    private readonly Vector2 basePoint;
    private readonly float baseDepth;
    private readonly bool fromSkin;
    private readonly Color colour;
    private readonly float spacing;

    /// <summary>
    /// The tabs in display order.
    /// </summary>
    protected List<ItemButton> Elements = new List<ItemButton>();

    /// <summary>
    /// The sprites of every tab, as they were added to the layer.
    /// </summary>
    internal List<AnimatedSprite2> Sprites = new List<AnimatedSprite2>();

    /// <summary>
    /// The selected tab; null before the first selection.
    /// </summary>
    internal ItemButton cld;

    /// <summary>
    /// Raised with the newly selected value as sender.
    /// </summary>
    internal event EventHandler SelectionChanged;

    /// <summary>
    /// assetId is passed on by the callers' layouts; every tab here uses the same art.
    /// </summary>
    internal GroupSelector(SpriteManager3 layer, int assetId, Vector2 basePoint, float baseDepth, bool fromSkin, Color colour, int spacing)
    {
        this.layer = layer;
        this.basePoint = basePoint;
        this.baseDepth = baseDepth;
        this.fromSkin = fromSkin;
        this.colour = colour;
        this.spacing = spacing;
    }

    /// <summary>
    /// Adds a tab at the end of the row.
    /// </summary>
    internal ItemButton AddOption(string text, object value)
    {
        ItemButton button = CreateElement(text, value, PositionOf(Elements.Count), baseDepth);
        button.Clicked += OnLoad;
        Elements.Add(button);
        Sprites.AddRange(button.children);
        if (layer != null)
            layer.AddSpriteList(button.children);
        return button;
    }

    /// <summary>
    /// Sets the caption of the tab that carries value, adding the tab when there is none.
    /// </summary>
    internal ItemButton SetText(string text, object value)
    {
        ItemButton button = Elements.Find(b => b.tag != null && b.tag.Equals(value));
        if (button == null)
            return AddOption(text, value);
        button.label.Text = text;
        button.label.hasTextChanged = true;
        return button;
    }

    protected virtual ItemButton CreateElement(string resourceName, object creator, Vector2 basePoint, float baseDepth)
    {
        // The hover loop brightens the tab colour.
        Transformation hover = new Transformation(colour, ColorMath.Lighten(colour, 0.3f), 0, 100);
        return new ItemButton(resourceName, creator, basePoint, baseDepth, false, fromSkin, hover);
    }

    /// <summary>
    /// A tab was clicked: it becomes the selection.
    /// </summary>
    protected virtual void OnLoad(object sender, EventArgs e)
    {
        ItemButton button = sender as ItemButton;
        if (button != null)
            Select(button.tag, false);
    }

    /// <summary>
    /// Selects the tab whose value equals value and raises SelectionChanged unless silent. Returns
    /// the tab, or null (selecting nothing) when no tab carries the value.
    /// </summary>
    internal ItemButton Select(object value, bool silent = false)
    {
        ItemButton button = Elements.Find(b => b.tag != null && b.tag.Equals(value));
        if (button == null)
            return null;

        if (cld != null)
        {
            cld.sprite.FadeColourTo(colour, 100);
            cld.label.TextBold = false;
            cld.label.hasTextChanged = true;
        }
        cld = button;
        button.sprite.FadeColourTo(Color.White, 100);
        button.label.TextBold = true;
        button.label.hasTextChanged = true;

        if (!silent && SelectionChanged != null)
            SelectionChanged(button.tag, EventArgs.Empty);
        return button;
    }

    /// <summary>
    /// Moves every tab to its place after the order of Elements changed.
    /// </summary>
    protected void RefreshLayout()
    {
        for (int i = 0; i < Elements.Count; i++)
        {
            Vector2 position = PositionOf(i);
            foreach (AnimatedSprite2 sprite in Elements[i].children)
                sprite.MoveToWithEasing(position, 200, FadeDirection.In);
        }
    }

    private Vector2 PositionOf(int index)
    {
        return basePoint + new Vector2(index * (TabWidth + spacing), 0f);
    }
}
