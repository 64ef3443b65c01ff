/*
 * A vertical scroll area. Track is a sprite manager clipped to Bounds, and its ViewOrigin follows
 * scrollPosition; the thumb sprite inside it both shows and drives that offset. ScrollTo is where
 * the offset is set: it clamps the value, moves Track and resizes and places the thumb. SetBounds
 * and SetContentSize both end in it. Input handlers are hooked to the global InputManager in the
 * constructor and unhooked in Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common.Helpers;

internal class ScrollBar : GameComponent
{
    /// <summary>
    /// Its IsFinished state counts as "held" and is what lets a drag begin.
    /// </summary>
    private readonly AnimatedSprite2 thumb;

    private Vector2 contentSize;

    internal Rectangle Bounds;

    /// <summary>
    /// GameHost.Time of the latest drag step.
    /// </summary>
    internal int LastTimeStamp;

    /// <summary>
    /// Signed wheel count: up adds 1 and down subtracts 1, but a turn against the current sign
    /// first resets it to 0. Up, up, down gives 1, 2, then -1.
    /// </summary>
    private float wheelVelocity;

    private bool isDragging;

    private Vector2 dragStartCursor;

    private Vector2 scrollPosition;

    private Vector2 dragStartScroll;

    internal SpriteManager3 Track;

    internal bool IsActive;

    internal event VoidDelegate Scrolled;

    internal bool IsThumbHeld
    {
        get
        {
            return thumb.IsFinished;
        }
    }

    internal ScrollBar(Rectangle bounds, Vector2 size, bool widescreen)
        : base(GameHost.Instance)
    {
        InputManager.OnDrag += new EventHandler(HandleDrag);
        InputManager.OnClickUp += new EventHandler(HandleClickUp);
        InputManager.OnWheelDown += new EventHandler(HandleWheelDown);
        InputManager.OnWheelUp += new EventHandler(HandleWheelUp);
        Track = new SpriteManager3(widescreen);
        Track.CheckAnchorBounds = true;
        thumb = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0.999f, true, Color.White);
        thumb.isCulledOnScreen = true;
        thumb.hasAnimations = true;
        thumb.LoopTransformation = new Transformation(Color.White, Color.YellowGreen, 0, 0);
        thumb.isActive = true;
        thumb.isTransformsStarted = true;
        thumb.scaleValue = 1.6f;
        Track.AddSprite(thumb);
        contentSize = size;
        IsActive = true;
        // Runs last because it needs contentSize and thumb in place; it ends in ScrollTo, which
        // sizes the thumb.
        SetBounds(bounds);
    }

    private void HandleWheelUp(object sender, EventArgs args)
    {
        // Only turns with the cursor inside Track.ClipRect count, and those mark the wheel as
        // handled.
        if (IsActive && Track.ClipRect.Contains(InputManager.CursorPosition.X, InputManager.CursorPosition.Y))
        {
            InputManager.WheelHandled = true;
            if (wheelVelocity < 0f)
            {
                wheelVelocity = 0f;
            }

            wheelVelocity++;
        }
    }

    private void HandleWheelDown(object sender, EventArgs args)
    {
        if (IsActive && Track.ClipRect.Contains(InputManager.CursorPosition.X, InputManager.CursorPosition.Y))
        {
            InputManager.WheelHandled = true;
            if (wheelVelocity > 0f)
            {
                wheelVelocity = 0f;
            }

            wheelVelocity--;
        }
    }

    internal void SetContentSize(Vector2 size)
    {
        contentSize = size;
        ScrollTo(scrollPosition);
    }

    private void UpdateThumb()
    {
        // The thumb shows only when the content is taller than Bounds. Its height is Bounds.Height
        // squared over the content height, minus 4, with a minimum of 14. Its top runs from 2 at
        // offset 0 to Bounds.Height minus thumb height minus 2 at the maximum. Example: with
        // height 200 and content 800, the thumb is 46 tall, and at offset 300 of 600 its top is 2
        // + 0.5 × 150 = 77.
        bool overflows = contentSize.Y > Bounds.Height;
        thumb.hasAnimations = overflows;
        if (overflows)
        {
            thumb.FadeIn(100);
        }
        else
        {
            thumb.FadeOut(100);
        }

        if (overflows)
        {
            thumb.Scale = new Vector2(6f, Math.Max(14f, (float)Bounds.Height / contentSize.Y * (float)Bounds.Height - 4f));
            thumb.Position = new Vector2((float)(Bounds.Width - 8), 2f + scrollPosition.Y / (contentSize.Y - (float)Bounds.Height) * ((float)Bounds.Height - thumb.Scale.Y - 4f));
        }
    }

    internal void SetBounds(Rectangle bounds)
    {
        // Re-clamps the current offset and re-sizes the thumb against the new height by way of
        // SetContentSize.
        Bounds = bounds;
        Track.SetViewRect(Bounds);
        SetContentSize(contentSize);
    }

    internal void ScrollTo(Vector2 position)
    {
        scrollPosition = new Vector2(0f, MathHelper.Clamp(position.Y, 0f, (float)contentSize.Y - (float)Bounds.Height));
        // NaN can come in from the drag formula when its divisor is zero, and Clamp passes NaN
        // through. It is replaced by 0 so Track never gets a NaN origin.
        if (float.IsNaN(scrollPosition.X))
        {
            scrollPosition.X = 0f;
        }

        if (float.IsNaN(scrollPosition.Y))
        {
            scrollPosition.Y = 0f;
        }

        Track.ViewOrigin = scrollPosition;
        UpdateThumb();
    }

    public void Show()
    {
        IsActive = true;
        Track.Alpha = 1f;
    }

    internal void Hide()
    {
        IsActive = false;
        // While hidden, drag, release, wheel and RefreshTrack are all ignored; DrawContent still
        // draws, at alpha 0.
        Track.Alpha = 0f;
    }

    /// <summary>
    /// Draws what the scroll area holds.
    /// </summary>
    internal void DrawContent()
    {
        Track.DrawSprites();
    }

    private void HandleClickUp(object sender, EventArgs args)
    {
        if (!IsActive)
        {
            return;
        }

        if (isDragging)
        {
            isDragging = false;
        }
    }

    private void HandleDrag(object sender, EventArgs args)
    {
        if (!IsActive)
        {
            return;
        }

        // Starts a drag only while the thumb is held, recording the cursor and offset;
        // HandleClickUp ends it.
        if (!isDragging && thumb.IsFinished)
        {
            isDragging = true;
            dragStartCursor = InputManager.CursorPosition * (float)GameHost.WindowRatio;
            dragStartScroll = scrollPosition;
        }

        if (isDragging)
        {
            LastTimeStamp = GameHost.Time;
            // The inverse of UpdateThumb's mapping. Cursor travel along the thumb's track scales
            // by the content overflow divided by that track. In the example above, 15 pixels of
            // drag scroll 15 × 600 / 150 = 60. ScrollTo keeps only the Y part.
            ScrollTo(dragStartScroll + (InputManager.CursorPosition * (float)GameHost.WindowRatio - dragStartCursor) * (contentSize.Y - (float)Bounds.Height) / ((float)Bounds.Height - thumb.Scale.Y - 4f));
        }
    }

    public void RefreshTrack()
    {
        if (!IsActive)
        {
            return;
        }

        // Same draw as DrawContent, but skipped while inactive.
        Track.DrawSprites();
    }

    protected override void Dispose(bool disposing)
    {
        InputManager.OnDrag -= new EventHandler(HandleDrag);
        InputManager.OnClickUp -= new EventHandler(HandleClickUp);
        InputManager.OnWheelDown -= new EventHandler(HandleWheelDown);
        InputManager.OnWheelUp -= new EventHandler(HandleWheelUp);
        Track.Dispose();
        base.Dispose(disposing);
    }

    internal void EnsureVisible()
    {
        if (IsActive)
        {
            return;
        }

        // Unlike Show, this sets only IsActive and leaves Track.Alpha unchanged.
        IsActive = true;
    }

    public override void Initialize()
    {
    }

    public void Rebuild()
    {
        // DisposeAll empties the track, so the thumb is added back before the content size is
        // zeroed, which hides the thumb and scrolls back to the top.
        Track.DisposeAll();
        Track.AddSprite(thumb);
        SetContentSize(Vector2.Zero);
    }
}
