/*
 * Lets the user reorder a GroupSelector's ItemButtons by dragging one of them. OnLoad records the
 * loaded button as the dragged one and subscribes to drag events. Each drag event may move that
 * button to another button's index and then calls RefreshLayout. End of drag unsubscribes and
 * clears the drag state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Input;
using osu.Graphics.Sprites;
using Microsoft.Xna.Framework.Graphics;


class DraggableGroupSelector : GroupSelector
{
    protected ItemButton Current;
    private ItemButton lastSwapTarget;
    private float lastDragX;
    private int lastSwapTime;
    private int lastDirection;

    internal DraggableGroupSelector(SpriteManager3 layer, int assetID, Vector2 basePoint, float baseDepth, bool assetOverride, Color color)
        : base(layer, assetID, basePoint, baseDepth, assetOverride, color, 0)
    { }

    /// <summary>
    /// Adds nothing to the base element; the drag handling lives in the event handlers.
    /// </summary>
    protected override ItemButton CreateElement(string resourceName, object creator, Vector2 basePoint, float baseDepth)
    {
        ItemButton newobj = base.CreateElement(resourceName, creator, basePoint, baseDepth);

        return newobj;
    }

    protected override void OnLoad(object sender, EventArgs e)
    {
        base.OnLoad(sender, e);

        Current = sender as ItemButton;
        lastDragX = InputManager.MousePosition.X;
        InputManager.OnDrag += new EventHandler(HandleDrag);
        InputManager.OnEndDrag += new EventHandler(HandleEndDrag);
    }

    void HandleDrag(object sender, EventArgs e)
    {
        ItemButton panelBelow = null;

        // The target is the first element, other than the dragged one, whose sprite has finished
        // animating.
        foreach (ItemButton p in Elements)
            if (p != Current && p.sprite.IsFinished)
            {
                panelBelow = p;
                break;
            }

        if (panelBelow != null)
        {
            // A swap is considered when there is no reference position, the pointer has moved more
            // than 20 horizontally, or more than 500 has passed since the last swap.
            if (lastDragX == 0 ||
                Math.Abs(InputManager.MousePosition.X - lastDragX) > 20 ||
                GameHost.Time - lastSwapTime > 500)
            {
                if (GameHost.Time - lastSwapTime > 100)
                {
                    //allow a little buffer after drags to let animation play out.
                    if (lastSwapTarget == panelBelow && lastDirection == (InputManager.MousePosition.X > lastDragX ? 1 : -1) && GameHost.Time - lastSwapTime < 500)
                    {
                        return;
                    }

                    lastSwapTarget = panelBelow;
                    lastSwapTime = GameHost.Time;

                    // The index is read before Remove. With the dragged button at 1 and the target
                    // at 3, removal shifts the target to 2 and inserting at 3 puts the dragged
                    // button after it. From a higher index, it lands at the target's old slot,
                    // before the target.
                    int endIndex = Elements.IndexOf(panelBelow);

                    Elements.Remove(Current);

                    //check if we are dragging up or down the list
                    lastDirection = InputManager.MousePosition.X > lastDragX ? 1 : -1;

                    lastDragX = InputManager.MousePosition.X;

                    Elements.Insert(endIndex, Current);

                    RefreshLayout();
                }
            }
        }
    }

    private void HandleEndDrag(object sender, EventArgs e)
    {
        InputManager.OnDrag -= new EventHandler(HandleDrag);
        InputManager.OnEndDrag -= new EventHandler(HandleEndDrag);
        Current = null;
        lastSwapTarget = null;
        // Zero serves as the no-reference marker that makes the next drag pass the first check.
        lastDragX = 0;
    }
}
