using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Tabs laid out in rows, each an ItemButton carrying a value (its tag). A row holds
/// ItemsPerColumn tabs 74 pixels apart; each further row sits 14 pixels higher and 10 to the
/// right. Clicking a tab selects it and raises ValueChanged with its value as sender.
/// </summary>
internal class ItemGrid
{
    internal const int TabWidth = 74;

    internal const int RowHeight = 14;

    protected readonly SpriteManager3 Manager;

    private readonly Vector2 position;

    private readonly float depth;

    /// <summary>
    /// The tabs in display order.
    /// </summary>
    internal List<ItemButton> Items = new List<ItemButton>();

    /// <summary>
    /// The sprites of every tab.
    /// </summary>
    internal List<AnimatedSprite2> SpriteList = new List<AnimatedSprite2>();

    /// <summary>
    /// Tabs in one row.
    /// </summary>
    protected int ItemsPerColumn;

    /// <summary>
    /// The height every row past the first takes from the space below the tabs.
    /// </summary>
    protected int ItemsPerRow = 6;

    protected readonly bool ItemHyperE;

    protected readonly bool ItemEx;

    /// <summary>
    /// The hover colours of a tab, from the grid's colour to a lighter one.
    /// </summary>
    protected readonly Transformation ItemTransformation;

    /// <summary>
    /// The selected tab; null before the first selection.
    /// </summary>
    internal ItemButton SelectedItem;

    /// <summary>
    /// Raised when a tab becomes selected, with its value as sender.
    /// </summary>
    internal event EventHandler ValueChanged;

    internal ItemGrid(SpriteManager3 manager, int size, Vector2 position, float depth, bool hyperE, Color colour)
    {
        Manager = manager;
        ItemsPerColumn = Math.Max(1, size);
        this.position = position;
        this.depth = depth;
        ItemHyperE = hyperE;
        ItemTransformation = new Transformation(colour, ColorMath.Lighten(colour, 0.3f), 0, 100);
    }

    /// <summary>
    /// The tab under the cursor, whichever of its sprites is hovered.
    /// </summary>
    protected ItemButton Current
    {
        get
        {
            AnimatedSprite2 hovered = Manager.ActiveSprite;
            if (hovered == null)
                return null;
            return Items.Find(item => item.children.Contains(hovered));
        }
    }

    /// <summary>
    /// Adds a tab for value, first (top) or last, unless one is there already.
    /// </summary>
    internal virtual ItemButton InsertItem(string name, object value, bool top)
    {
        return InsertAt(name, value, top ? 0 : Items.Count);
    }

    /// <summary>
    /// Adds a tab for value, named after it, unless one is there already.
    /// </summary>
    internal ItemButton Add(object value)
    {
        return InsertItem(value.ToString(), value, false);
    }

    /// <summary>
    /// Adds a tab for value under name, unless one is there already.
    /// </summary>
    internal ItemButton AddChannel(string name, object value)
    {
        return InsertItem(name, value, false);
    }

    /// <summary>
    /// Puts a new tab for value at index, or returns the tab that already carries value.
    /// </summary>
    protected ItemButton InsertAt(string name, object value, int index)
    {
        ItemButton existing = Find(value);
        if (existing != null)
            return existing;

        index = Math.Max(0, Math.Min(index, Items.Count));
        ItemButton item = CreateElement(name, value, PositionOf(index), depth);
        item.Clicked += OnItemClicked;
        Items.Insert(index, item);
        SpriteList.AddRange(item.children);
        Manager.AddSpriteList(item.children);
        MoveSelectedLast();
        return item;
    }

    protected virtual ItemButton CreateElement(string name, object value, Vector2 position, float depth)
    {
        return new ItemButton(name, value, position, depth, ItemHyperE, ItemEx, ItemTransformation);
    }

    /// <summary>
    /// Removes the tab that carries value.
    /// </summary>
    internal void Remove(object value)
    {
        ItemButton item = Find(value);
        if (item == null)
            return;

        item.Clicked -= OnItemClicked;
        Items.Remove(item);
        foreach (AnimatedSprite2 sprite in item.children)
        {
            SpriteList.Remove(sprite);
            Manager.RemoveSprite(sprite);
        }
        if (SelectedItem == item)
            SelectedItem = null;
        MoveSelectedLast();
    }

    /// <summary>
    /// Selects the tab that carries value, raising ValueChanged.
    /// </summary>
    internal void Focus(object value)
    {
        ItemButton item = Find(value);
        if (item != null)
            Select(item, false);
    }

    /// <summary>
    /// Makes item the selected tab, drawn in white; ValueChanged is raised unless silent.
    /// </summary>
    internal void Select(ItemButton item, bool silent)
    {
        if (SelectedItem != null && SelectedItem != item)
            SelectedItem.sprite.FadeColourTo(SelectedItem.sprite.LoopTransformation != null ? SelectedItem.sprite.LoopTransformation.StartColour : ItemTransformation.StartColour, 100);
        SelectedItem = item;
        if (item == null)
            return;
        item.sprite.FadeColourTo(Color.White, 100);
        if (!silent && ValueChanged != null)
            ValueChanged(item.tag, EventArgs.Empty);
    }

    /// <summary>
    /// Sets the number of tabs in a row and lays them out again.
    /// </summary>
    internal void SetRowCount(int count)
    {
        count = Math.Max(1, count);
        if (count == ItemsPerColumn)
            return;
        ItemsPerColumn = count;
        MoveSelectedLast();
    }

    /// <summary>
    /// Moves every tab to the place of its index in Items, and draws the selected tab above the
    /// others.
    /// </summary>
    internal virtual void MoveSelectedLast()
    {
        for (int i = 0; i < Items.Count; i++)
        {
            Vector2 target = PositionOf(i);
            foreach (AnimatedSprite2 sprite in Items[i].children)
            {
                if (sprite.InitialPosition == target)
                    continue;
                sprite.InitialPosition = target;
                sprite.MoveToWithEasing(target, 200, FadeDirection.In);
            }
        }
        if (SelectedItem != null && Items.Contains(SelectedItem))
        {
            foreach (AnimatedSprite2 sprite in SelectedItem.children)
                Manager.ReAddSprite(sprite);
        }
    }

    private ItemButton Find(object value)
    {
        if (value == null)
            return null;
        return Items.Find(item => item.tag != null && item.tag.Equals(value));
    }

    private Vector2 PositionOf(int index)
    {
        int row = index / ItemsPerColumn;
        return new Vector2(position.X + index % ItemsPerColumn * TabWidth + row * 10, position.Y + 6f - RowHeight * (1 + row));
    }

    private void OnItemClicked(object sender, EventArgs e)
    {
        Select(sender as ItemButton, false);
    }
}
