/*
 * Keeps a list of highlight overlays that are shown together with a staggered start and hidden
 * again by a later click, raising Changed when a click closes them. Construction subscribes
 * HandleClick to InputManager.OnClick, and Dispose disposes the items and removes that
 * subscription.
 */
using System;
using System.Collections.Generic;

class AnimationGroup : IDisposable
{
    private bool isActive;
    private bool justActivated;
    internal List<HighlightOverlay> Items;
    private SpriteManager3 spriteManager;

    internal event EventHandler Changed;

    internal AnimationGroup(SpriteManager3 container) : this(container, new List<HighlightOverlay>()) { }

    internal AnimationGroup(SpriteManager3 container, List<HighlightOverlay> collection)
    {
        Items = collection;
        spriteManager = container;
        isActive = false;

        InputManager.OnClick += new EventHandler(HandleClick);
    }

    internal void ActivateItems()
    {
        isActive = true;
        // HandleClick only clears this flag on the first click it sees after activation, so the
        // group closes on the second click instead.
        justActivated = true;
        int scheduleTime = 0;
        foreach (HighlightOverlay s in Items)
        {
            s.Show(scheduleTime);
            // Each overlay starts 20 later than the one before, so three items start at 0, 20 and
            // 40.
            scheduleTime += 20;
        }            
    }

    internal void DeactivateItems()
    {
        isActive = false;

        foreach (HighlightOverlay s in Items)
            s.Hide();
    }

    internal bool IsActive
    {
        get
        {
            return isActive;
        }

        set
        {
            isActive = value;
            // ActivateItems and DeactivateItems also set isActive, so the field ends up matching
            // value either way.
            if (value) ActivateItems(); else DeactivateItems();
        }
    }

    internal void DisposeItems()
    {
        foreach (HighlightOverlay s in Items)
            s.Dispose();

        Items.Clear();
    }

    void HandleClick(object sender, EventArgs e)
    {
        if (IsActive && !justActivated)
        {
            DeactivateItems();
            // Changed fires only for a click-driven close, not for DeactivateItems or the IsActive
            // setter.
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
        justActivated = false;
    }

    #region IDisposable Members

    public void Dispose()
    {
        DisposeItems();
        InputManager.OnClick -= new EventHandler(HandleClick);
    }

    #endregion
}
