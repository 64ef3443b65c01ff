/*
 * A drop-down menu made of text sprites. A title sprite opens the list, and entry sprites are
 * stacked below it, or above it when the menu opens upwards. AddEntry places entries in order,
 * moving nextPosition 13 pixels each time, and ClearEntries removes them and resets that position.
 * Clicking the title fades the entries in, and the next global click through InputManager closes
 * them again. Choosing an entry, by click or by tag, makes it bold, puts its text on the title and
 * raises Changed unless the call is silent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal partial class ContextMenu
{
    /// <summary>
    /// May be null; AddEntryCore, ClearEntries and Dispose check for that before using it.
    /// </summary>
    internal SpriteManager3 spriteManager;

    /// <summary>
    /// Title is also Items[0]. It shows the selected entry's text, and clicking it opens the menu.
    /// </summary>
    internal TextSprite Title;

    /// <summary>
    /// Where the title sits; ResetPosition derives the first entry's position from it.
    /// </summary>
    private Vector2 basePosition;

    /// <summary>
    /// Where the next entry will be placed. It moves 13 pixels per entry, down or up depending on
    /// opensUpwards.
    /// </summary>
    private Vector2 nextPosition;

    private bool opensUpwards;

    private bool isExpanded;

    /// <summary>
    /// HandleClick clears this on every call, so it spares the menu from at most one close.
    /// </summary>
    private bool suppressClose;

    private float width;

    private float depth;

    /// <summary>
    /// Tag of the selected entry; null after Reset.
    /// </summary>
    public object PendingTarget;

    /// <summary>
    /// Index of the selection within ActiveTooltips, which holds entries only, so the first entry
    /// is 0; -1 after Reset.
    /// </summary>
    public int SelectedIndex;

    /// <summary>
    /// The list handed to the manager as a whole: the title first, then each entry in the order
    /// added.
    /// </summary>
    internal List<AnimatedSprite2> Items = new List<AnimatedSprite2>();

    /// <summary>
    /// Entries only, in the order added. These fade in and out with the menu and are what FindItem
    /// searches.
    /// </summary>
    internal List<AnimatedSprite2> ActiveTooltips = new List<AnimatedSprite2>();

    private AnimatedSprite2 selectedItem;

    /// <summary>
    /// Background that a sprite without a Color tag returns to when hover is lost.
    /// </summary>
    internal Color DefaultColor = Color.Gray;

    private bool enabled = true;

    /// <summary>
    /// Defaults: width 118, draw depth 0.98, opening downwards.
    /// </summary>
    internal ContextMenu(SpriteManager3 manager, string title, Vector2 position)
        : this(manager, title, position, 118f, 0.98f, false)
    {
    }

    internal ContextMenu(SpriteManager3 manager, string title, Vector2 position, bool upwards)
        : this(manager, title, position, 118f, 0.98f, upwards)
    {
    }

    internal ContextMenu(SpriteManager3 manager, string title, Vector2 position, float menuWidth, float drawDepth)
        : this(manager, title, position, menuWidth, drawDepth, false)
    {
    }

    internal ContextMenu(SpriteManager3 manager, string title, Vector2 position, float menuWidth, float drawDepth, bool upwards)
    {
        spriteManager = manager;
        width = menuWidth;
        opensUpwards = upwards;
        basePosition = position;
        depth = drawDepth;
        // ResetPosition reads basePosition and opensUpwards, so both must be assigned before this
        // call.
        ResetPosition();
        Title = new TextSprite(title, 13f, basePosition, new Vector2(menuWidth + 2f, 15f), depth + 0.01f, true, Color.White, false);
        Title.BackgroundColour = Color.Black;
        Title.BorderWidth = 2;
        Title.BorderColour = Color.White;
        Title.TextAlignment = HorizontalAnchor.LeftFixed;
        Title.Reset += new EventHandler(HandleItemHoverLost);
        Title.Updated += new EventHandler(HandleItemHover);
        Title.hasAnimations = true;
        // The title shares the entry handlers, so a click on it goes through SetSelected, which
        // opens the menu.
        Title.Completed += new EventHandler(HandleItemClicked);
        Title.TextBold = true;
        Items.Add(Title);
        if (manager != null)
        {
            manager.AddSpriteList(Items);
        }

        // Every click anywhere reaches HandleClick, which is how a click outside the menu closes
        // it.
        InputManager.OnClick += new EventHandler(HandleClick);
        InputManager.OnClickUp += HandleClickUp;
    }

    /// <summary>
    /// Dispose calls GC.SuppressFinalize, so this finalizer is skipped once Dispose has been called
    /// explicitly.
    /// </summary>
    ~ContextMenu()
    {
        Dispose();
    }

    /// <summary>
    /// On release while the menu is open, the manager's active sprite, unless it is the title, is
    /// completed, which selects it through HandleItemClicked. The menu is then closed.
    /// </summary>
    private void HandleClickUp(object sender, EventArgs args)
    {
        if (!isExpanded)
        {
            return;
        }

        if (spriteManager.ActiveSprite != null && spriteManager.ActiveSprite != Title)
        {
            spriteManager.ActiveSprite.TriggerCompleted();
            HandleClick(null, null);
        }
    }

    public bool Enabled
    {
        get
        {
            return enabled;
        }

        set
        {
            if (enabled == value)
            {
                return;
            }

            // enabled still holds the old value here, so an open menu is closed only when it is
            // being disabled.
            if (enabled)
            {
                HandleClick(null, null);
            }

            enabled = value;
            if (!enabled)
            {
                // While disabled, SetSelected refuses to open the menu, and the title background
                // turns DarkGray.
                Title.IsFinished = false;
            }

            Title.hasAnimations = enabled;
            Title.BackgroundColour = enabled ? Color.Black : Color.DarkGray;
            Title.RefreshTexture();
        }
    }

    /// <summary>
    /// Fades the entries out if the menu is open and suppressClose is not set. suppressClose is
    /// cleared either way, so it protects only the click that opened the menu.
    /// </summary>
    private void HandleClick(object sender, EventArgs args)
    {
        if (isExpanded && !suppressClose)
        {
            isExpanded = false;
            foreach (AnimatedSprite2 item in ActiveTooltips)
            {
                item.FadeOut(100);
            }
        }

        suppressClose = false;
    }

    internal void AddEntry(string text, object tag)
    {
        AddEntryCore(text, tag, 0, Color.Black);
    }

    internal void AddEntry(string text, object tag, Color colour)
    {
        AddEntryCore(text, tag, 0, colour);
    }

    /// <summary>
    /// tagNumeric is stored in the sprite's Lifetime. Only an entry with a non-null tag gets
    /// animations and a Completed handler, so a null-tag entry cannot be chosen by clicking, and
    /// FindItem never finds it either.
    /// </summary>
    internal void AddEntryCore(string text, object tag, int tagNumeric, Color colour)
    {
        TextSprite entry = new TextSprite(text, 12f, nextPosition, new Vector2(width + 1f, 14f), depth + 0.02f, true, Color.TransparentWhite, false);
        entry.TextAlignment = HorizontalAnchor.LeftFixed;
        entry.BackgroundColour = colour;
        entry.BorderWidth = 1;
        entry.BorderColour = Color.White;
        entry.Reset += new EventHandler(HandleItemHoverLost);
        entry.Updated += new EventHandler(HandleItemHover);
        if (tag != null)
        {
            entry.hasAnimations = true;
            entry.Completed += new EventHandler(HandleItemClicked);
        }

        entry.Tag = tag;
        entry.Lifetime = tagNumeric;
        entry.sequenceDuration = -1000;
        ActiveTooltips.Add(entry);
        Items.Add(entry);
        if (spriteManager != null)
        {
            spriteManager.AddSprite(entry);
        }

        // Upwards, the step comes before placement, so the first entry sits 13 pixels above the
        // title's top. Downwards, placement comes first. With base (100,200) going down, entries
        // land at (101,215), (101,228) and (101,241); going up they land at (101,187) and
        // (101,174).
        if (opensUpwards)
        {
            nextPosition -= new Vector2(0f, 13f);
        }

        entry.Position = nextPosition;
        if (!opensUpwards)
        {
            nextPosition += new Vector2(0f, 13f);
        }
    }

    /// <summary>
    /// Removes entries one at a time from both lists and from the manager and disposes them. The
    /// title stays in Items. nextPosition is then reset, so new entries start next to the title
    /// again.
    /// </summary>
    internal void ClearEntries()
    {
        while (ActiveTooltips.Count > 0)
        {
            AnimatedSprite2 item = ActiveTooltips[0];
            ActiveTooltips.Remove(item);
            Items.Remove(item);
            if (spriteManager != null)
            {
                spriteManager.RemoveSprite(item);
            }

            item.Dispose();
        }
        ResetPosition();
    }

    /// <summary>
    /// Entries are inset 1 pixel. A downward menu starts 15 pixels down, just below the
    /// 15-pixel-tall title. An upward menu starts level with the title's top, because AddEntryCore
    /// steps up before placing each entry.
    /// </summary>
    private void ResetPosition()
    {
        if (opensUpwards)
        {
            nextPosition = basePosition + new Vector2(1f, 0f);
            return;
        }

        nextPosition = basePosition + new Vector2(1f, 15f);
    }

    private void HandleItemClicked(object sender, EventArgs args)
    {
        // sender is the completed sprite: either the title, which opens the menu, or an entry that
        // SetSelected finds in ActiveTooltips.
        SetSelected(sender, false);
    }

    /// <summary>
    /// The title opens the menu; an entry, or the entry whose tag equals target, becomes the
    /// selection: bold, its text on the title, and Changed raised unless silent. False when no
    /// entry matches.
    /// </summary>
    internal bool SetSelected(object target, bool silent)
    {
        if (target == Title)
        {
            if (enabled && !isExpanded)
            {
                isExpanded = true;
                // The click that opened the menu reaches HandleClick too, and must not close it.
                suppressClose = true;
                foreach (AnimatedSprite2 entry in ActiveTooltips)
                {
                    entry.FadeIn(100);
                }
            }
            return true;
        }

        AnimatedSprite2 item = target as AnimatedSprite2;
        // A sprite that is not one of this menu's entries, or any other object, is looked up as a
        // tag, so callers may pass either a sprite or a tag.
        if (item == null || !ActiveTooltips.Contains(item))
        {
            item = FindItem(target);
        }
        if (item == null)
        {
            return false;
        }

        if (selectedItem is TextSprite)
        {
            (selectedItem as TextSprite).TextBold = false;
            // hasTextChanged makes the sprite redraw with its new bold state.
            selectedItem.hasTextChanged = true;
        }
        selectedItem = item;
        if (item is TextSprite)
        {
            (item as TextSprite).TextBold = true;
            item.hasTextChanged = true;
        }
        Title.Text = item.Text;
        SelectedIndex = ActiveTooltips.IndexOf(item);
        PendingTarget = item.Tag;
        if (!silent && Changed != null)
        {
            Changed(this, EventArgs.Empty);
        }
        return true;
    }

    /// <summary>
    /// Folds the entries away.
    /// </summary>
    internal void Close()
    {
        // Clearing suppressClose first lets Close shut the menu even right after it was opened.
        suppressClose = false;
        HandleClick(null, null);
    }

    /// <summary>
    /// Stops listening to clicks and takes the menu's sprites off their manager.
    /// </summary>
    public void Dispose()
    {
        // A newly built delegate removes the original one, because delegate equality compares the
        // target and the method.
        InputManager.OnClick -= new EventHandler(HandleClick);
        InputManager.OnClickUp -= HandleClickUp;
        if (spriteManager != null)
        {
            spriteManager.RemoveSpriteList(Items);
        }
        GC.SuppressFinalize(this);
    }

    internal event EventHandler Changed;

    /// <summary>
    /// An entry tagged with a Color keeps its own colour, lightened by 0.1 on hover and darkened by
    /// 0.1 when the cursor leaves. Any other sprite turns black on hover and returns to
    /// DefaultColor afterwards.
    /// </summary>
    private void HandleItemHover(object sender, EventArgs args)
    {
        TextSprite item = sender as TextSprite;
        if (item != null)
        {
            if (item.Tag is Color)
            {
                item.BackgroundColour = ColorMath.Lighten(item.BackgroundColour, 0.1f);
            }
            else
            {
                item.BackgroundColour = Color.Black;
            }

            item.hasTextChanged = true;
        }
    }

    private void HandleItemHoverLost(object sender, EventArgs args)
    {
        TextSprite item = sender as TextSprite;
        if (item != null)
        {
            if (item.Tag is Color)
            {
                item.BackgroundColour = ColorMath.Darken(item.BackgroundColour, 0.1f);
            }
            else
            {
                item.BackgroundColour = DefaultColor;
            }

            item.hasTextChanged = true;
        }
    }

    /// <summary>
    /// Returns false only when no entry has an equal tag. A found sprite is always in
    /// ActiveTooltips, so SetSelected succeeds for it.
    /// </summary>
    public bool SelectItem(object tag, bool silent)
    {
        AnimatedSprite2 item = FindItem(tag);
        if (item != null)
        {
            SetSelected(item, silent);
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the entry tag's Equals, so a boxed value such as an int or a Color matches by value.
    /// The first match in adding order wins.
    /// </summary>
    public AnimatedSprite2 FindItem(object tag)
    {
        foreach (AnimatedSprite2 item in ActiveTooltips)
        {
            if (item.Tag != null && item.Tag.Equals(tag))
            {
                return item;
            }
        }

        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Reset()
    {
        // Only the bold state is undone; selectedItem itself is kept, so the next SetSelected
        // unbolds it again harmlessly.
        if (selectedItem != null && selectedItem is TextSprite)
        {
            (selectedItem as TextSprite).TextBold = false;
            selectedItem.hasTextChanged = true;
        }

        // The title text is replaced with the string from Module1.sa. SelectedIndex and
        // PendingTarget then read as no selection.
        Title.Text = Module1.sa<string>(-392892054);
        SelectedIndex = -1;
        PendingTarget = null;
    }
}
