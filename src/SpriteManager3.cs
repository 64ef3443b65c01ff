/*
 * Keeps a depth-sorted list of animated sprites and, once per DrawSprites call, advances each
 * sprite's timed transformations against either the game clock or the audio clock. It then maps
 * positions into screen space according to the sprite's layout mode, trims sprites to a clip
 * rectangle, and draws them through an XNA SpriteBatch or OpenGL. Sprites enter through AddSprite
 * or InsertSprite; while HoldSprites is on, sprites with transformations wait in a pending list,
 * then in a queue that DrawSprites drains once each head sprite's first transformation is due.
 * They leave through RemoveSprite, owner-based removal, or automatic removal when DrawSprites
 * finds nothing left to show. The sprite under the cursor is found by UpdateHover, both during
 * drawing and again in HandleClick on mouse events, and the static click and hit flags plus
 * SyncLock are shared by every instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu.Graphics.OpenGl;
using osu.Graphics.Sprites;
using osu_common.Helpers;

internal class SpriteManager3 : IDisposable
{
    /// <summary>
    /// Static flag set by HandleClick after it triggers a sprite; while it is true, HandleClick in
    /// any instance returns before triggering another sprite.
    /// </summary>
    internal static bool ClickHandled;
    /// <summary>
    /// Static flag shared by all instances, set when an active sprite is clicked or hovered under
    /// ForceHitRegistration. While it or its saved copy is set, UpdateHover ignores sprites that
    /// are not active unless ForceHitRegistration is on.
    /// </summary>
    internal static bool HitRegistered;
    internal static bool HoverLocked;
    /// <summary>
    /// Snapshot written by SaveHitState; UpdateHover treats it exactly like HitRegistered when
    /// deciding whether hover detection may run.
    /// </summary>
    private static bool savedHitRegistered;
    /// <summary>
    /// Counts live instances: raised by every constructor call, lowered once by Dispose thanks to
    /// the disposed guard.
    /// </summary>
    internal static int ActiveInstances;

    /// <summary>
    /// Sprites with transformations added while HoldSprites is true, kept ordered by their default
    /// comparison through BinarySearch; they move to queuedSprites, in that order, when HoldSprites
    /// is switched off.
    /// </summary>
    private readonly List<AnimatedSprite2> pendingSprites = new List<AnimatedSprite2>();
    /// <summary>
    /// First-in, first-out list drained by DrawSprites only while ProcessQueue is set, and only up
    /// to the first sprite whose earliest transformation has not started yet.
    /// </summary>
    private readonly Queue<AnimatedSprite2> queuedSprites = new Queue<AnimatedSprite2>();
    private readonly SpriteDepthComparer depthComparer = new SpriteDepthComparer();
    /// <summary>
    /// Main draw list, kept in depthComparer order by the insertion methods; drawing walks it front
    /// to back, so later entries are drawn over earlier ones.
    /// </summary>
    internal List<AnimatedSprite2> Sprites;
    /// <summary>
    /// Layer-wide opacity multiplier. At 0 both DrawSprites and HandleClick return early; otherwise
    /// it scales each sprite's byte alpha, e.g. sprite opacity 0.5 with Alpha 0.8 gives (byte)(0.5
    /// * 0.8 * 255) = 102.
    /// </summary>
    internal float Alpha = 1f;
    /// <summary>
    /// Game time captured at construction; ApplyTimeShift shifts Game-origin transformations by the
    /// time elapsed since this value.
    /// </summary>
    internal int LastTime = GameHost.Time;
    /// <summary>
    /// Starts true so the first DrawSprites call runs ApplyTimeShift, which clears it; setting it
    /// again requests another shift.
    /// </summary>
    internal bool TimeShiftPending = true;
    /// <summary>
    /// When false, HandleClick still updates hover state but returns before triggering any sprite.
    /// </summary>
    internal bool RequireButtonHeld = true;
    /// <summary>
    /// When set, sprites whose isTransformsStarted is false are offset by -ViewOrigin, screen
    /// offsets get the ClipRect corner added, overhanging edges are trimmed to ClipRect, and hover
    /// requires the cursor inside ClipRect.
    /// </summary>
    internal bool ApplyClipOffset = true;
    /// <summary>
    /// Decides whether the host's horizontal offset goes into ClipRect and which static rectangle
    /// the default clip uses; the constructor sets it to the inverse of ignoreOffset.
    /// </summary>
    internal bool UseHostOffset = true;
    /// <summary>
    /// Scroll origin in base coordinates, subtracted from positions before layout mapping and used
    /// as the view's top-left corner by the anchor bounds check.
    /// </summary>
    internal Vector2 ViewOrigin = Vector2.Zero;
    /// <summary>
    /// Replaced in the constructor by one of the static rectangles; it drives ClipRect only after
    /// SetViewRect, but its width and height are always used by the anchor bounds check.
    /// </summary>
    internal Rectangle ViewRect = new Rectangle(0, 0, GameHost.BaseWidth, GameHost.BaseHeight);
    /// <summary>
    /// A negative value turns fading off. Otherwise each DrawSprites call moves CurrentOpacity
    /// 0.002 toward it, so going from 0 to 1 takes 500 calls.
    /// </summary>
    internal float TargetOpacity = -1f;
    internal bool AdditiveBlend;
    /// <summary>
    /// Not a transparency value: clamped to 0..1 and scaled to 0..255, it is subtracted from each
    /// colour channel to darken sprites.
    /// </summary>
    internal float CurrentOpacity;
    internal bool ForceHitRegistration;
    /// <summary>
    /// When set, DrawSprites zeroes PixelCount and accumulates the scaled on-screen area of every
    /// texture it draws.
    /// </summary>
    internal bool CountPixels;
    private bool useCustomViewRect;
    /// <summary>
    /// Enables draining queuedSprites, keeps DrawSprites running on an empty list, and lets expired
    /// sprites be removed even when their Origin is not None.
    /// </summary>
    internal bool ProcessQueue;
    private bool holdSprites;
    /// <summary>
    /// sequenceDuration of the current hover candidate; a sprite with a lower value replaces it,
    /// and -1 means none chosen yet.
    /// </summary>
    private int hoveredOrder;
    /// <summary>
    /// Source of increasing stamps written into sequenceDuration for sprites whose value is not
    /// negative, so earlier-added sprites win hover ties.
    /// </summary>
    private int drawCounter;
    /// <summary>
    /// Sprite chosen by the last hover pass; its IsFinished flag is used as the hovered marker and
    /// is cleared when hover moves elsewhere.
    /// </summary>
    internal AnimatedSprite2 ActiveSprite;
    /// <summary>
    /// While set, UpdateHover skips sprites that are not active unless ForceHitRegistration is on.
    /// </summary>
    internal bool IsSuppressed;
    /// <summary>
    /// Screen-space clip area rebuilt at the start of every DrawSprites call from the view
    /// rectangle, WindowRatio and host offsets.
    /// </summary>
    internal FloatRectangle ClipRect;
    /// <summary>
    /// Draws a sprite even when the visibility checks cleared found; the texture path still
    /// requires found, so this mainly affects text sprites.
    /// </summary>
    internal bool AlwaysDraw;
    private bool disposed;
    private bool hoverFound;
    internal int PixelCount;
    /// <summary>
    /// Turns on a cheap cull for Standard and StandardNoScale sprites whose anchor point lies
    /// outside the view.
    /// </summary>
    internal bool CheckAnchorBounds;

    internal SpriteManager3() : this(false)
    {
    }

    /// <summary>
    /// ignoreOffset selects DefaultViewRect and disables the host offset; otherwise AltViewRect is
    /// used. The handlers attached to the static InputManager and GameHost events keep this
    /// instance reachable until Dispose detaches them.
    /// </summary>
    internal SpriteManager3(bool ignoreOffset)
    {
        ActiveInstances++;

        Sprites = new List<AnimatedSprite2>();

        InputManager.OnClick += MouseClicked;
        InputManager.OnDoubleClick += MouseDoubleClicked;

        UseHostOffset = !ignoreOffset;

        ViewRect = ignoreOffset ? DefaultViewRect : AltViewRect;

        GameHost.TexturesReloaded += HandleTextureReset;
    }

    /// <summary>
    /// Counts sprites in all three collections, so held and queued sprites that are not drawn yet
    /// are included.
    /// </summary>
    internal int TotalCount => Sprites.Count + pendingSprites.Count + queuedSprites.Count;

    /// <summary>
    /// Only a true argument acts: every TextSprite's cached Sprite is disposed and set to null, and
    /// sprites of other kinds are left alone.
    /// </summary>
    private void HandleTextureReset(bool reset)
    {
        if (!reset)
            return;

        for (int i = Sprites.Count, j = 0; j < i; j++)
        {
            AnimatedSprite2 sprite = Sprites[j];

            if (sprite is TextSprite && sprite.Sprite != null)
            {
                sprite.Sprite.Dispose();
                sprite.Sprite = null;
            }
        }
    }

    /// <summary>
    /// Only a change from true to false flushes pending sprites into the queue, keeping their
    /// sorted order; the pending list is emptied so nothing is queued twice.
    /// </summary>
    internal bool HoldSprites
    {
        get => holdSprites;

        set
        {
            if (holdSprites && !value)
            {
                int i = pendingSprites.Count;
                if (i > 0)
                {
                    for (int j = 0; j < i; j++)
                        queuedSprites.Enqueue(pendingSprites[j]);
                    pendingSprites.Clear();
                }
            }

            holdSprites = value;
        }
    }

    private void MouseDoubleClicked(object sender, EventArgs e)
    {
        HandleClick(true);
    }

    private void MouseClicked(object sender, EventArgs e)
    {
        HandleClick(false);
    }

    /// <summary>
    /// Runs a fresh hover pass over all sprites, restores the previous hover sprite's flag if hover
    /// moved, and then triggers the hovered sprite only when every gate in the long condition below
    /// lets it through.
    /// </summary>
    private void HandleClick(bool doubleClick)
    {
        if (Alpha == 0f)
            return;

        AnimatedSprite2 temp = ActiveSprite;

        ActiveSprite = null;
        hoverFound = false;
        hoveredOrder = -1;

        // UpdateHover ignores sprites whose isFinishedFlag is false, so only sprites drawn in the
        // last DrawSprites call can be hit.
        for (int i = Sprites.Count, j = 0; j < i; j++)
            UpdateHover(Sprites[j]);

        if (temp != null && temp != ActiveSprite)
        {
            temp.IsFinished = false;
        }

        if (ActiveSprite == null)
            return;

        // Triggering needs all of: RequireButtonHeld set, right button not pressed, not a plain
        // click outside Play mode or while paused or blocked (unless the button is held),
        // ClickHandled clear, the sprite having animations or being reversed, the sprite drawn
        // last frame, and for a double click a reversed sprite. Example: a single click on a drawn
        // sprite with animations in Play mode triggers it; the same click on a non-reversed sprite
        // as a double click returns here.
        if (!RequireButtonHeld
            || InputState.RightButton == ButtonState.Pressed
            || (!doubleClick && !InputManager.IsHolding && (GameHost.CurrentMode != GameMode.Play || InputState.IsPaused || InputState.IsBlocked)
                || (ClickHandled || (!ActiveSprite.hasAnimations && !ActiveSprite.isReversed ||
                                     (!ActiveSprite.isFinishedFlag || doubleClick && !ActiveSprite.isReversed)))))
        {
            return;
        }

        // TriggerCompleted runs before ClickHandled is set, so any further click handling it
        // starts still sees the flag clear.
        ActiveSprite.TriggerCompleted();
        ClickHandled = true;

        // Only active sprites register a hit; that hit then blocks hover detection on non-active
        // sprites in every instance.
        if (ActiveSprite != null && ActiveSprite.isActive)
            HitRegistered = true;
    }

    /// <summary>
    /// Unlike AddSprite, this ignores HoldSprites and always inserts straight into the draw list
    /// under the lock.
    /// </summary>
    internal void InsertSprite(AnimatedSprite2 s)
    {
        if (s == null) return;

        lock (SyncLock)
        {
            // A negative result is the complement of the insertion point; a found index inserts
            // the new sprite before the equal one.
            int index = Sprites.BinarySearch(s, depthComparer);
            // Negative sequenceDuration values are left as they are; other values are overwritten
            // with the next stamp, e.g. the third stamped sprite gets 2.
            if (s.sequenceDuration >= 0)
                s.sequenceDuration = drawCounter++;

            Sprites.Insert(index < 0 ? ~index : index, s);
        }
    }

    internal void AddSprite(AnimatedSprite2 s)
    {
        if (s == null) return;

        int index;

        // A held sprite with transformations goes to pendingSprites using the default comparison
        // rather than depthComparer, gets no stamp, and is not locked. Sprites without
        // transformations skip holding and are drawn at once.
        if (HoldSprites && s.transformations.Count > 0)
        {
            index = pendingSprites.BinarySearch(s);
            if (index < 0)
            {
                pendingSprites.Insert(~index, s);
                return;
            }

            pendingSprites.Insert(index, s);
            return;
        }

        // The lock keeps insertion from racing with DrawSprites, which walks Sprites by index.
        lock (SyncLock)
        {
            index = Sprites.BinarySearch(s, depthComparer);
            if (s.sequenceDuration >= 0)
                s.sequenceDuration = drawCounter++;

            Sprites.Insert(index < 0 ? ~index : index, s);
        }
    }

    /// <summary>
    /// Removing first and then adding puts a sprite whose sort keys changed back in depth order;
    /// the sprite also receives a new stamp if its sequenceDuration is not negative.
    /// </summary>
    internal void ReAddSprite(AnimatedSprite2 s)
    {
        RemoveSprite(s);
        AddSprite(s);
    }

    /// <summary>
    /// Full re-sort under the lock, for when sort keys change on many sprites at once.
    /// </summary>
    internal void SortSprites()
    {
        lock (SyncLock)
        {
            Sprites.Sort(depthComparer);
        }
    }

    internal void AddSprites(AnimatedSprite2[] list)
    {
        AddSpritesWithOwner(list, null);
    }

    /// <summary>
    /// Null entries are skipped. Tag is written after AddSprite, so a held sprite is tagged while
    /// sitting in the pending list and still matches owner searches once it reaches Sprites.
    /// </summary>
    internal void AddSpritesWithOwner(AnimatedSprite2[] list, object owner)
    {
        for (int i = list.Length, j = 0; j < i; j++)
        {
            AnimatedSprite2 s = list[j];

            if (s != null)
            {
                AddSprite(s);
                s.Tag = owner;
            }
        }
    }

    /// <summary>
    /// Each sprite is added and then tagged with owner, in list order.
    /// </summary>
    internal void AddSpritesOwned(List<AnimatedSprite2> sprites, object owner)
    {
        int c = sprites.Count;

        for (int i = 0; i < c; i++)
        {
            AnimatedSprite2 s = sprites[i];
            AddSprite(s);
            s.Tag = owner;
        }
    }

    /// <summary>
    /// Adds each sprite in order through AddSprite, so HoldSprites applies to every one of them.
    /// </summary>
    internal void AddSpriteList(List<AnimatedSprite2> sprites)
    {
        int c = sprites.Count;

        for (int i = 0; i < c; i++)
            AddSprite(sprites[i]);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// The disposed flag makes repeat calls do nothing, so ActiveInstances drops only once and the
    /// handlers are detached once.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (disposed) return;

        disposed = true;

        ActiveInstances--;
        DisposeAll();

        InputManager.OnClick -= MouseClicked;
        InputManager.OnDoubleClick -= MouseDoubleClicked;
        GameHost.TexturesReloaded -= HandleTextureReset;
    }

    /// <summary>
    /// Disposes and clears the draw list, the queue and the pending list under the lock. Called on
    /// its own, it leaves the event handlers attached and the instance usable.
    /// </summary>
    internal void DisposeAll()
    {
        lock (SyncLock)
        {
            for (int i = 0; i < Sprites.Count; i++)
                Sprites[i].Dispose();
            Sprites.Clear();

            foreach (AnimatedSprite2 sprite in queuedSprites)
                sprite.Dispose();
            queuedSprites.Clear();

            for (int i = 0; i < pendingSprites.Count; i++)
                pendingSprites[i].Dispose();

            pendingSprites.Clear();
        }
    }

    /// <summary>
    /// Returns a new list, so the caller may change it freely; sprites with a null Tag never match,
    /// and matching uses the Tag's Equals.
    /// </summary>
    internal List<AnimatedSprite2> FindSpritesByOwner(object owner)
    {
        lock (SyncLock)
        {
            return Sprites.FindAll(s => s.Tag != null && s.Tag.Equals(owner));
        }
    }

    /// <summary>
    /// RemoveSpriteList locks again inside this lock; Monitor locks are re-entrant, so the same
    /// thread does not block itself.
    /// </summary>
    internal void RemoveSpritesByOwner(object owner)
    {
        lock (SyncLock)
        {
            RemoveSpriteList(Sprites.FindAll(s => s.Tag != null && s.Tag.Equals(owner)));
        }
    }

    /// <summary>
    /// List.Remove drops the first equal entry and does not dispose it; clearing isFinishedFlag
    /// keeps a later hover or click pass from treating the sprite as drawn.
    /// </summary>
    internal void RemoveSprite(AnimatedSprite2 s)
    {
        if (s != null)
        {
            lock (SyncLock)
            {
                Sprites.Remove(s);
            }

            s.isFinishedFlag = false;
        }
    }

    /// <summary>
    /// For lists of more than 50, a range removal is tried: if the list's first sprite is found at
    /// index and its last sprite sits exactly at index + Count - 1, the run is taken to match and
    /// removed at once. Example: 60 sprites with the first at 10 need the last at 69. Otherwise
    /// each sprite goes through RemoveSprite.
    /// </summary>
    internal void RemoveSpriteList(List<AnimatedSprite2> list)
    {
        if (list == null) return;

        if (list.Count > 50)
        {
            int index = Sprites.BinarySearch(list[0], depthComparer);
            if (index >= 0)
            {
                int end = index + list.Count - 1;
                if (end < Sprites.Count && Sprites[end] == list[list.Count - 1])
                {
                    // Within the run, only sprites whose ownsTexture is set are disposed, walking
                    // from index up to but not including end.
                    for (int i = index; i < end; i++)
                    {
                        if (Sprites[i].ownsTexture)
                            Sprites[i].Dispose();
                    }

                    Sprites.RemoveRange(index, list.Count);
                    return;
                }
            }
        }

        int count = list.Count;

        // Fallback path: each sprite is removed by equality search, which also clears its
        // isFinishedFlag, and none is disposed.
        lock (SyncLock)
        {
            for (int i = 0; i < count; i++)
                RemoveSprite(list[i]);
        }
    }

    /// <summary>
    /// A layer that is not visible draws nothing.
    /// </summary>
    internal bool IsVisible = true;

    /// <summary>
    /// Per-frame update and draw. It computes ClipRect, drains the queue, and then for each sprite
    /// evaluates its transformations in up to three passes, runs the visibility checks, maps the
    /// position into screen space, trims to ClipRect, updates hover and draws. Sprites that have
    /// nothing left to do are removed along the way.
    /// </summary>
    internal void DrawSprites()
    {
        if (!IsVisible)
            return;
        lock (SyncLock)
        {
            int listSize = Sprites.Count;

            if (CountPixels)
                PixelCount = 0;
            // The previous hover sprite is kept so that, after this frame's hover pass, its marker
            // can be cleared if a different sprite won.
            AnimatedSprite2 s = ActiveSprite;
            ActiveSprite = null;
            hoveredOrder = -1;
            hoverFound = false;

            // ActiveSprite is already cleared here, so an empty layer reports no hover.
            if (listSize == 0 && !ProcessQueue)
                return;

            // Marking every sprite undrawn makes hover and clicks ignore an invisible layer.
            if (Alpha == 0f)
            {
                for (int j = 0; j < listSize; j++)
                {
                    Sprites[j].isFinishedFlag = false;
                }

                return;
            }

            // Steps at most 0.002 per call and never overshoots: CurrentOpacity 0.999 with target
            // 1 becomes exactly 1.
            if (TargetOpacity >= 0f)
            {
                if (TargetOpacity > CurrentOpacity)
                {
                    CurrentOpacity = Math.Min(TargetOpacity, CurrentOpacity + 0.002f);
                }
                else if (TargetOpacity < CurrentOpacity)
                {
                    CurrentOpacity = Math.Max(TargetOpacity, CurrentOpacity - 0.002f);
                }
            }

            // Both clocks are read once per frame; each sprite picks the audio clock when its
            // Origin is Audio and game time otherwise.
            int time = GameHost.Time;
            int audioTime = Clock<int>.Read(AudioEngine.CurrentTime);
            if (TimeShiftPending)
                ApplyTimeShift();

            // ClipRect is the view rectangle scaled by WindowRatio and shifted by the host
            // offsets. Example: WindowRatio 1.5, OffsetX 100, rect (10, 20, 200, 100) gives X 115,
            // Y 30 + OffsetY, width 300 and height 150. The vertical host offset is added in every
            // branch, the horizontal one only when UseHostOffset is set.
            if (useCustomViewRect)
            {
                ClipRect = new FloatRectangle((UseHostOffset ? GameHost.OffsetX : 0) + ViewRect.X * GameHost.WindowRatio,
                                              ViewRect.Y * GameHost.WindowRatio + GameHost.OffsetY,
                                              ViewRect.Width * GameHost.WindowRatio,
                                              ViewRect.Height * GameHost.WindowRatio);
            }
            else if (UseHostOffset)
            {
                ClipRect = new FloatRectangle(GameHost.OffsetX + AltViewRect.X * GameHost.WindowRatio,
                                              AltViewRect.Y * GameHost.WindowRatio + GameHost.OffsetY,
                                              AltViewRect.Width * GameHost.WindowRatio,
                                              AltViewRect.Height * GameHost.WindowRatio);
            }
            else
            {
                ClipRect = new FloatRectangle(DefaultViewRect.X * GameHost.WindowRatio, DefaultViewRect.Y * GameHost.WindowRatio + GameHost.OffsetY,
                                              DefaultViewRect.Width * GameHost.WindowRatio, DefaultViewRect.Height * GameHost.WindowRatio);
            }

            // The queue drains in order and stops at the first sprite whose earliest
            // transformation starts after its clock, or at a null entry. Sprites behind it wait
            // even if they are due.
            if (ProcessQueue)
            {
                bool canMove = true;

                while (canMove && queuedSprites.Count > 0)
                {
                    AnimatedSprite2 sprite = queuedSprites.Peek();
                    canMove = sprite != null && (sprite.transformations.Count == 0 || !(sprite.transformations[0].StartTime >
                                                                                      (sprite.Origin == RestartTarget.Audio ? audioTime : time)));
                    if (canMove)
                    {
                        AddSprite(queuedSprites.Dequeue());
                        // Moved sprites are inserted by depth and may land anywhere in the list,
                        // so listSize is raised to keep the loop bound equal to the list length.
                        listSize++;
                    }
                }
            }

            // Tracks whether a SpriteBatch.Begin is open, so the batch can be ended before a blend
            // change and once after the loop.
            bool started = false;

            try
            {
                // isLastBlend is the blend mode of the open or next batch; initialBlend is the
                // layer default used to notice that a switch has already happened.
                SpriteBlendMode isLastBlend = AdditiveBlend ? SpriteBlendMode.Additive : SpriteBlendMode.AlphaBlend;
                SpriteBlendMode initialBlend = isLastBlend;

                for (int i = 0; i < listSize; i++)
                {
                    AnimatedSprite2 sprite = Sprites[i];

                    // Clipped sprites are skipped completely: they are not updated, drawn or
                    // removed.
                    if (sprite.isClipped)
                        continue;

                    int clockTime = sprite.Origin == RestartTarget.Audio ? audioTime : time;

                    AnimatedSprite anim = sprite as AnimatedSprite;
                    if (anim != null)
                        anim.UpdateFrame();

                    int commandCount = sprite.transformations.Count;
                    // found starts as isFlipped, so such sprites take the draw and update path
                    // even when no command is running.
                    bool found = sprite.isFlipped;

                    bool startCommandPassed = false;
                    bool endCommandPassed = false;

                    bool setFlipH = false;
                    bool setFlipV = false;
                    bool setBlendAdd = false;
                    bool rotPassed = false;
                    bool scalePassed = false;
                    bool alphaPassed = false;
                    bool movePassed = false;
                    bool moveXPassed = false;
                    bool moveYPassed = false;
                    bool colourPassed = false;
                    bool isVscale = false;

                    // First pass over commands. Example at clock 500: 700-800 sets
                    // startCommandPassed and is skipped; 100-300 sets endCommandPassed and is
                    // skipped; 400-600 sets startCommandPassed and falls through as running.
                    // startCommandPassed therefore means some command has not finished yet.
                    for (int j = 0; j < commandCount; j++)
                    {
                        Transformation command = sprite.transformations[j];

                        if (command.StartTime >= clockTime ||
                            command.EndTime >= clockTime)
                        {
                            // between start and end, or will start
                            startCommandPassed = true;

                            if (command.StartTime > clockTime)
                                continue;
                        }

                        if (command.EndTime <= clockTime)
                        {
                            endCommandPassed = true;

                            if (command.EndTime < clockTime)
                                continue;
                        }

                        // executing command in this loop
                        found = true;

                        // For fade, move, scale, rotation and colour the first running command in
                        // list order wins, guarded by the passed flags. MovementX and MovementY
                        // have no guard, so the last running one wins. The parameter commands only
                        // raise flags while they run.
                        switch (command.Type)
                        {
                        case TransformationType.Fade:
                            if (alphaPassed)
                                continue;

                            sprite.Opacity =
                                InterpolateFloat(command.StartFloat, command.EndFloat, clockTime,
                                                 command.StartTime,
                                                 command.EndTime, command.Easing);
                            alphaPassed = true;
                            break;
                        case TransformationType.Movement:
                            if (movePassed)
                                continue;

                            sprite.Position = InterpolateVector(command.StartVector,
                                                                command.EndVector, clockTime,
                                                                command.StartTime,
                                                                command.EndTime, command.Easing);
                            // Pixel-snapped sprites face along their path. Example: moving from
                            // (0,0) to (0,10) gives atan2(10, 0) = π/2, reduced by π for
                            // screen-space sprites.
                            if (sprite.isPixelSnapped)
                            {
                                Vector2 line = command.EndVector - command.StartVector;
                                sprite.rotation = (float) Math.Atan2(line.Y, line.X);
                                if (sprite.isScreenSpace)
                                    sprite.rotation -= (float) Math.PI;
                            }

                            movePassed = true;
                            break;
                        case TransformationType.MovementX:
                            sprite.Position.X =
                                InterpolateFloat(command.StartFloat, command.EndFloat, clockTime,
                                                 command.StartTime,
                                                 command.EndTime, command.Easing);
                            moveXPassed = true;
                            break;
                        case TransformationType.MovementY:
                            sprite.Position.Y =
                                InterpolateFloat(command.StartFloat, command.EndFloat, clockTime,
                                                 command.StartTime,
                                                 command.EndTime, command.Easing);
                            moveYPassed = true;
                            break;
                        case TransformationType.Scale:
                            if (scalePassed)
                                continue;

                            sprite.scaleValue =
                                InterpolateFloat(command.StartFloat, command.EndFloat, clockTime,
                                                 command.StartTime,
                                                 command.EndTime, command.Easing);
                            scalePassed = true;
                            break;
                        case TransformationType.VectorScale:
                            if (scalePassed)
                                continue; // use the first one

                            sprite.Scale = InterpolateVector(command.StartVector,
                                                             command.EndVector, clockTime,
                                                             command.StartTime,
                                                             command.EndTime, command.Easing);
                            isVscale = true;
                            scalePassed = true;
                            break;
                        case TransformationType.Rotation:
                            if (rotPassed)
                                continue;

                            sprite.rotation =
                                InterpolateFloat(command.StartFloat, command.EndFloat, clockTime,
                                                 command.StartTime,
                                                 command.EndTime, command.Easing);
                            rotPassed = true;
                            break;
                        case TransformationType.Colour:
                            if (colourPassed)
                                continue;

                            sprite.Colour =
                                InterpolateColour(command.StartColour, command.EndColour, clockTime,
                                                  command.StartTime,
                                                  command.EndTime, command.Easing);
                            colourPassed = true;
                            break;
                        case TransformationType.ParameterFlipHorizontal:
                            setFlipH = true;
                            break;
                        case TransformationType.ParameterFlipVertical:
                            setFlipV = true;
                            break;
                        case TransformationType.ParameterAdditive:
                            setBlendAdd = true;
                            break;
                        }
                    }

                    // Entered when a command is running, when isFlipped seeded found, or when
                    // finished and pending commands both exist. Otherwise the sprite is marked
                    // undrawn below.
                    if (startCommandPassed && endCommandPassed || found)
                    {
                        // Second pass, walking backwards over finished commands: the end value of
                        // the last finished command fills any property no running command has set.
                        // Walking backwards keeps the indexes of commands not yet visited valid
                        // after RemoveAt.
                        for (int j = commandCount - 1; j >= 0; j--)
                        {
                            Transformation command = sprite.transformations[j];

                            if (command.EndTime < clockTime)
                            {
                                found = true;

                                switch (command.Type)
                                {
                                case TransformationType.Fade:
                                    if (!alphaPassed)
                                    {
                                        sprite.Opacity = command.EndFloat;
                                        alphaPassed = true;
                                    }

                                    break;
                                case TransformationType.Movement:
                                    if (!movePassed)
                                    {
                                        sprite.Position = command.EndVector;
                                        movePassed = true;
                                    }

                                    break;
                                case TransformationType.MovementX:
                                    if (!moveXPassed)
                                        sprite.Position.X = command.EndFloat;
                                    break;
                                case TransformationType.MovementY:
                                    if (!moveYPassed)
                                        sprite.Position.Y = command.EndFloat;
                                    break;
                                case TransformationType.Scale:
                                    if (!scalePassed)
                                    {
                                        sprite.scaleValue = command.EndFloat;
                                        scalePassed = true;
                                    }

                                    break;
                                case TransformationType.VectorScale:
                                    if (!scalePassed)
                                    {
                                        sprite.Scale = command.EndVector;
                                        isVscale = true;
                                        scalePassed = true;
                                    }

                                    break;
                                case TransformationType.Rotation:
                                    if (!rotPassed)
                                    {
                                        sprite.rotation = command.EndFloat;
                                        rotPassed = true;
                                    }

                                    break;
                                case TransformationType.Colour:
                                    if (!colourPassed)
                                    {
                                        sprite.Colour = command.EndColour;
                                        colourPassed = true;
                                    }

                                    break;
                                }

                                // Finished, non-looping commands of isFlipped sprites with Origin
                                // None are dropped, and commandCount is lowered to match.
                                if (sprite.Origin == RestartTarget.None && !command.Loop &&
                                    sprite.isFlipped)
                                {
                                    // drop transformations that already lie in the past
                                    sprite.transformations.RemoveAt(j);
                                    commandCount--;
                                }
                            }
                        }

                        // Third pass: commands that have not started give their start value to
                        // properties still unset, the earliest in list order first. Such commands
                        // always set startCommandPassed, so this pass finds work only for sprites
                        // whose Origin is not None.
                        if (!startCommandPassed || sprite.Origin != RestartTarget.None)
                        {
                            for (int j = 0; j < commandCount; j++)
                            {
                                Transformation command = sprite.transformations[j];
                                if (command.StartTime >= clockTime)
                                {
                                    switch (command.Type)
                                    {
                                    case TransformationType.Fade:
                                        if (alphaPassed)
                                            continue;
                                        sprite.Opacity = command.StartFloat;
                                        alphaPassed = true;
                                        continue;
                                    case TransformationType.Movement:
                                        if (movePassed)
                                            continue;
                                        sprite.Position = command.StartVector;
                                        movePassed = true;
                                        continue;
                                    case TransformationType.MovementX:
                                        if (moveXPassed)
                                            continue;
                                        sprite.Position.X = command.StartFloat;
                                        continue;
                                    case TransformationType.MovementY:
                                        if (moveYPassed)
                                            continue;
                                        sprite.Position.Y = command.StartFloat;
                                        continue;
                                    case TransformationType.Scale:
                                        if (scalePassed)
                                            continue;
                                        sprite.scaleValue = command.StartFloat;
                                        scalePassed = true;
                                        continue;
                                    case TransformationType.VectorScale:
                                        if (scalePassed)
                                            continue;
                                        sprite.Scale = command.StartVector;
                                        isVscale = true;
                                        scalePassed = true;
                                        continue;
                                    case TransformationType.Rotation:
                                        if (rotPassed)
                                            continue;
                                        sprite.rotation = command.StartFloat;
                                        rotPassed = true;
                                        continue;
                                    case TransformationType.Colour:
                                        if (colourPassed)
                                            continue;
                                        sprite.Colour = command.StartColour;
                                        colourPassed = true;
                                        continue;
                                    }
                                }
                            }
                        }

                        // Only runs for looping sprites once some command has finished; addon
                        // counts how many commands were moved forward.
                        if (endCommandPassed && sprite.isLooping)
                        {
                            int addon = 0;
                            for (int k = 0; k < commandCount; k++)
                            {
                                Transformation command = sprite.transformations[k];
                                if (command.Loop && command.EndTime <= clockTime)
                                {
                                    addon++;
                                    int repeatDuration = command.LoopDelay;
                                    // Moves a finished looping command forward to the current
                                    // repeat. Example: StartTime 0, EndTime 100, Duration 100,
                                    // LoopDelay 50 and clock 400 give loopCount = 400 / 150 - 1 =
                                    // 1. The new StartTime is 100 + 100 + 150 * 1 = 350, and the
                                    // new EndTime is 350 + 100 = 450. Duration is read before
                                    // StartTime is overwritten.
                                    int duration = command.Duration;
                                    int loopCount = Math.Max(0, (clockTime - command.StartTime) / (duration + repeatDuration) - 1);
                                    command.StartTime = command.EndTime + duration + (duration + repeatDuration) * loopCount;
                                    command.EndTime = command.StartTime + duration;
                                }
                            }

                            // Moved commands may now start after others, so the list is re-sorted
                            // to keep later frames' passes in time order.
                            if (addon > 0)
                            {
                                sprite.transformations.Sort();
                            }
                        }

                        // A sprite at or below 0.001 opacity, or on a layer with no Alpha, counts
                        // as not visible.
                        found &= sprite.Opacity > 0.001 && Alpha > 0f;

                        bool reinsortSwitch = false;

                        // The HighBot values are positive when the anchor point lies above or left
                        // of the view and the LowBot values when it lies below or right. A point
                        // inside the view sets reinsortSwitch, which later skips the clip
                        // intersection test.
                        if (CheckAnchorBounds)
                        {
                            if (sprite.LayoutMode == FieldType.Standard || sprite.LayoutMode == FieldType.StandardNoScale)
                            {
                                if (!sprite.isTransformsStarted)
                                {
                                    float YHighBot = ViewOrigin.Y - sprite.Position.Y;
                                    float XHighBot = ViewOrigin.X - sprite.Position.X;

                                    float YLowBot = sprite.Position.Y - (ViewOrigin.Y + ViewRect.Height);
                                    float XLowBot = sprite.Position.X - (ViewOrigin.X + ViewRect.Width);

                                    reinsortSwitch = YHighBot <= 0 && YLowBot <= 0 && XHighBot <= 0 && XLowBot <= 0;

                                    // For unrotated sprites outside the view, a distance beyond
                                    // 480 vertically or 640 horizontally hides them, and otherwise
                                    // the anchor decides. A top-left anchored sprite extends right
                                    // and down, so it is hidden once its point is below or right
                                    // of the view. Example: view origin (0,0), width 640, point
                                    // (700,100) gives XLowBot 60, which hides it.
                                    if (!reinsortSwitch && sprite.rotation == 0)
                                    {
                                        if (YHighBot > 480 || YLowBot > 480 || XHighBot > 640 || XLowBot > 640)
                                            found = false;
                                        switch (sprite.Anchor)
                                        {
                                        case Anchor.TopLeft:
                                            if (YLowBot > 0 || XLowBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.TopCentre:
                                            if (YLowBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.TopRight:
                                            if (YLowBot > 0 || XHighBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.CentreLeft:
                                            if (XLowBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.CentreRight:
                                            if (XHighBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.BottomLeft:
                                            if (XLowBot > 0 || YHighBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.BottomCentre:
                                            if (YHighBot > 0)
                                                found = false;
                                            break;
                                        case Anchor.BottomRight:
                                            if (XHighBot > 0 || YHighBot > 0)
                                                found = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (found || AlwaysDraw)
                        {
                            // Computed before text and clip adjustments and later used as the
                            // display colour's alpha.
                            byte alpha = (byte) (sprite.Opacity * Alpha * 255.0f);
                            // DrawEffects is rebuilt each frame from the base flips plus any flip
                            // command running this frame, so an ended flip command stops applying.
                            sprite.DrawEffects = sprite.FlipEffects;

                            if (setFlipH)
                                sprite.DrawEffects |= SpriteEffects.FlipHorizontally;
                            if (setFlipV)
                                sprite.DrawEffects |= SpriteEffects.FlipVertically;

                            // Offset is the working screen position; Position keeps the sprite's
                            // coordinates for the next frame.
                            sprite.Offset = sprite.Position;

                            Vector2 origin = sprite.Origin2;
                            float scaleFactor = sprite.scaleValue;
                            Vector2 position;

                            // Text kinds: empty text hides the sprite unless its alignment is
                            // LeftFixed. Changed text refreshes the layout offset for SpriteText
                            // or non-TopLeft anchors, and the anchor then moves the origin into
                            // the text block. Example: layoutOffset (40, 10) with BottomCentre
                            // adds (20, 10).
                            if (sprite.Kind >= LayerElementType.NativeText)
                            {
                                TextSprite textSprite = sprite as TextSprite;
                                if (string.IsNullOrEmpty(sprite.Text) && textSprite != null && textSprite.TextAlignment != HorizontalAnchor.LeftFixed)
                                {
                                    found = false;
                                }
                                else
                                {
                                    if (sprite.hasTextChanged)
                                    {
                                        if (sprite.Kind == LayerElementType.SpriteText || sprite.Anchor != Anchor.TopLeft)
                                            sprite.GetInitialOffset();
                                    }

                                    switch (sprite.Anchor)
                                    {
                                    case Anchor.Centre:
                                        origin += sprite.layoutOffset * 0.5f;
                                        break;
                                    case Anchor.TopCentre:
                                        origin.X += sprite.layoutOffset.X * 0.5f;
                                        break;
                                    case Anchor.TopRight:
                                        origin.X += sprite.layoutOffset.X;
                                        break;
                                    case Anchor.BottomCentre:
                                        origin.X += sprite.layoutOffset.X / 2f;
                                        origin.Y += sprite.layoutOffset.Y;
                                        break;
                                    case Anchor.BottomRight:
                                        origin.X += sprite.layoutOffset.X;
                                        origin.Y += sprite.layoutOffset.Y;
                                        break;
                                    }

                                    // Interactive text gets a whole-pixel origin so glyphs line up
                                    // with pixels.
                                    if (sprite.isInteractive)
                                    {
                                        origin.X = (int) origin.X;
                                        origin.Y = (int) origin.Y;
                                    }
                                }
                            }

                            // ViewOrigin is subtracted in base coordinates, before any layout
                            // scaling.
                            if (ApplyClipOffset && !sprite.isTransformsStarted)
                                sprite.Offset -= ViewOrigin;

                            // Standard modes scale the offset by WindowRatio, and most also scale
                            // the sprite by SpriteRatio; snap variants measure from the right,
                            // centre or bottom, and the ClipRect corner is added last. Example:
                            // Standard, offset (100, 50), WindowRatio 2, ClipRect.X 80 gives X
                            // 280. Native modes stay in screen pixels, and gamefield modes defer
                            // to GameHost conversions.
                            switch (sprite.LayoutMode)
                            {
                            case FieldType.NativeStandardScale:
                                scaleFactor *= GameHost.SpriteRatio;
                                break;
                            case FieldType.NativeSnapRight:
                                // Measured from the right edge: offset X 20 on a 1280-wide screen
                                // gives 1260.
                                sprite.Offset.X = GameHost.ScreenWidth - sprite.Offset.X;
                                break;
                            case FieldType.NativeSnapBottomCentre:
                                sprite.Offset.X = GameHost.ScreenWidth / 2 + sprite.Offset.X;
                                sprite.Offset.Y = GameHost.ScreenHeight + GameHost.OffsetY - sprite.Offset.Y;
                                break;
                            case FieldType.Standard:
                                scaleFactor *= GameHost.SpriteRatio;
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardSnapCentre:
                                scaleFactor *= GameHost.SpriteRatio;
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                sprite.Offset.X = GameHost.ScreenWidth / 2 + sprite.Offset.X;
                                sprite.Offset.Y = GameHost.ScreenHeight / 2 + sprite.Offset.Y;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardSnapBottomCentre:
                                scaleFactor *= GameHost.SpriteRatio;
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                sprite.Offset.X = GameHost.ScreenWidth / 2 + sprite.Offset.X;
                                sprite.Offset.Y = GameHost.ScreenHeight + GameHost.OffsetY - sprite.Offset.Y;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardSnapRight:
                                scaleFactor *= GameHost.SpriteRatio;
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                sprite.Offset.X = GameHost.ScreenWidth - sprite.Offset.X;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardSnapCentreRight:
                                scaleFactor *= GameHost.SpriteRatio;
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                sprite.Offset.X = GameHost.ScreenWidth - sprite.Offset.X;
                                sprite.Offset.Y = GameHost.ScreenHeight / 2 + sprite.Offset.Y;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardNoScaleSnapRight:
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                sprite.Offset.X = GameHost.ScreenWidth - sprite.Offset.X;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardNoScale:
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardNoScaleExactCoordinates:
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.StandardGamefieldScale:
                                scaleFactor = scaleFactor * GameHost.WindowRatio * GameHost.GamefieldRatio;
                                sprite.Offset = GameHost.WindowRatio * sprite.Offset;
                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            case FieldType.Gamefield512x384Wide:
                                scaleFactor *= BeatmapData.SpriteRatio;

                                GameHost.GamefieldToScreenWide(ref sprite.Offset);
                                break;
                            case FieldType.Gamefield512x384:
                                scaleFactor *= BeatmapData.SpriteRatio;
                                GameHost.GamefieldToScreen(ref sprite.Offset);
                                break;
                            // Shrinks the field by FieldScale, centres it horizontally and puts
                            // three quarters of the spare height above it. Example: height 1000
                            // and FieldScale 0.8 shift Y by 1000 * 0.2 * 0.75 = 150.
                            case FieldType.Gamefield640x480:
                                sprite.Offset = sprite.Offset * GameHost.WindowRatio * GameHost.FieldScale;

                                sprite.Offset.X += GameHost.ScreenWidth * ((1f - GameHost.FieldScale) * 0.5f);
                                sprite.Offset.Y += GameHost.ScreenHeight * ((1f - GameHost.FieldScale) * 0.75f);

                                scaleFactor *= GameHost.FieldSpriteScale;

                                if (ApplyClipOffset)
                                {
                                    sprite.Offset.X += ClipRect.X;
                                    sprite.Offset.Y += ClipRect.Y;
                                }

                                break;
                            }

                            // The sprite's own Scale vector is used only when it is
                            // isCulledOnScreen or a vector-scale command set it; otherwise scaling
                            // is uniform.
                            Vector2 scale = sprite.isCulledOnScreen || isVscale ? sprite.Scale * scaleFactor : new Vector2(scaleFactor, scaleFactor);

                            // Interactive sprites round their offset up to whole pixels.
                            if (sprite.isInteractive)
                            {
                                sprite.Offset.X = (float) Math.Ceiling(sprite.Offset.X);
                                sprite.Offset.Y = (float) Math.Ceiling(sprite.Offset.Y);
                            }

                            // position is the origin in scaled pixels, and x, y are the top-left
                            // corner. Example: origin (16,16), scale 2, offset (300,200) give x
                            // 268 and y 168.
                            position = new Vector2(origin.X * scale.X, origin.Y * scale.Y);

                            float x = sprite.Offset.X - position.X; //x-position on screen
                            float y = sprite.Offset.Y - position.Y; //y-position on screen

                            // BlendMode holds the sprite's screen bounds, used for the clip test,
                            // hover hit tests and pixel counting.
                            sprite.BlendMode = new FloatRectangle(x, y, sprite.layoutWidth * scale.X, sprite.layoutHeight * scale.Y);

                            // The sprite is skipped when its bounds miss ClipRect. This test is
                            // bypassed when the anchor check placed it inside the view, for
                            // NativeStandardScale, and for StandardSnapRight when UseHostOffset is
                            // set. Skipped sprites lose both drawn and hover markers.
                            if (!reinsortSwitch && !FloatRectangle.Intersects(sprite.rotation, sprite.BlendMode, ClipRect, position) &&
                                sprite.LayoutMode != FieldType.NativeStandardScale &&
                                (sprite.LayoutMode != FieldType.StandardSnapRight || !UseHostOffset))
                            {
                                sprite.isFinishedFlag = false;
                                if (sprite.IsFinished)
                                {
                                    sprite.IsFinished = false;
                                }
                            }
                            else
                            {
                                // Marks the sprite as drawn this frame, which UpdateHover and
                                // HandleClick require before it can be hovered or clicked.
                                sprite.isFinishedFlag = true;

                                Rectangle sourceRectangle = new Rectangle(sprite.offsetX, sprite.offsetY, sprite.layoutWidth, sprite.layoutHeight);

                                // Trimming applies only to unrotated, unflipped sprites that are
                                // not TextSprite2. Overhang is converted to texels by dividing by
                                // scale. Example: x 900, width 200, scale 1 and ClipRect.Right
                                // 1000 cut the source width to 100. A source one texel wide is
                                // stretched, so its scale shrinks instead.
                                if (ApplyClipOffset && sprite.rotation == 0 && sprite.DrawEffects == SpriteEffects.None && !(sprite is TextSprite2))
                                {
                                    // trim the parts of the sprite that lie outside the clip area
                                    float difference;
                                    if ((difference = (x + sprite.layoutWidth * scale.X - ClipRect.Right) / scale.X) > 0) //we're off the right edge of the screen
                                    {
                                        if (sourceRectangle.Width > 1)
                                            sourceRectangle.Width -= (int) difference;
                                        else
                                            scale.X -= difference * scale.X;
                                    }

                                    if ((difference = (y + sprite.layoutHeight * scale.Y - ClipRect.Bottom) / scale.Y) > 0) //we're off the bottom edge of the screen
                                    {
                                        if (sourceRectangle.Height > 1)
                                            sourceRectangle.Height -= (int) difference;
                                        else
                                            scale.Y -= difference * scale.Y;
                                    }

                                    // Top and left trims move the start forward by whole texels.
                                    // Example: ClipRect.Left 0, x -30.5, scale 2 give 15.25,
                                    // truncated to 15; x moves by 30 to -0.5 and the source starts
                                    // 15 texels later.
                                    if ((difference = (ClipRect.Top - y) / scale.Y) > 0) //we're off the top edge of the screen
                                    {
                                        if (sourceRectangle.Height > 1)
                                            difference = (int) difference;
                                        y += difference * scale.Y;
                                        if (sourceRectangle.Height > 1)
                                        {
                                            sourceRectangle.Y += (int) difference;
                                            sourceRectangle.Height -= (int) difference;
                                        }
                                        else
                                            scale.Y -= difference * scale.Y;
                                    }

                                    if ((difference = (ClipRect.Left - x) / scale.X) > 0) //we're off the left edge of screen
                                    {
                                        if (sourceRectangle.Width > 1)
                                            difference = (int) difference;
                                        sprite.Offset.X += difference * scale.X;
                                        x += difference * scale.X;
                                        if (sourceRectangle.Width > 1)
                                        {
                                            sourceRectangle.X += (int) difference;
                                            sourceRectangle.Width -= (int) difference;
                                        }
                                        else
                                            scale.X -= difference * scale.X;
                                    }

                                    //recalculate position vector
                                    sprite.BlendMode = new FloatRectangle(x, y, sprite.layoutWidth * scale.X - sourceRectangle.X, sprite.layoutHeight * scale.Y - sourceRectangle.Y);
                                }

                                // The hover test runs after the drawn marker is set and uses this
                                // frame's trimmed bounds.
                                UpdateHover(sprite);

                                byte colorDecay;
                                // CurrentOpacity darkens each channel, floored at zero. Example:
                                // 0.2 gives a decay of 51, so red 200 becomes 149; hidden sprites
                                // get no decay. The alpha always comes from the opacity product
                                // computed earlier.
                                if (Alpha != 100f || CurrentOpacity != 0f || colourPassed)
                                {
                                    colorDecay = (byte) (MathHelper.Clamp(sprite.isHidden ? 0f : CurrentOpacity, 0f, 1f) * 255.0f);
                                    if (colorDecay == 0)
                                        sprite.displayColour = new Color(sprite.Colour.R, sprite.Colour.G, sprite.Colour.B, alpha);
                                    else
                                    {
                                        sprite.displayColour = new Color(
                                            (byte) Math.Max(0, sprite.Colour.R - colorDecay),
                                            (byte) Math.Max(0, sprite.Colour.G - colorDecay),
                                            (byte) Math.Max(0, sprite.Colour.B - colorDecay), alpha);
                                    }
                                }

                                SpriteBlendMode blend;

                                // Consecutive sprites share one SpriteBatch. When a sprite needs a
                                // different blend mode the open batch is ended, and the next Begin
                                // opens one with the new mode and separate alpha blending.
                                if (GameHost.UseXna)
                                {
                                    if (sprite.isCulled || setBlendAdd || isLastBlend != initialBlend)
                                    {
                                        blend = sprite.isCulled || AdditiveBlend || setBlendAdd ? SpriteBlendMode.Additive : SpriteBlendMode.AlphaBlend;
                                        if (blend != isLastBlend)
                                        {
                                            isLastBlend = blend;
                                            if (started)
                                            {
                                                GameHost.SpriteBatch.End();
                                                started = false;
                                            }
                                        }
                                    }

                                    if (!started)
                                    {
                                        GameHost.SpriteBatch.Begin(isLastBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                                        GameHost.SpriteBatch.GraphicsDevice.RenderState.SeparateAlphaBlendEnabled = true;
                                        GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaSourceBlend = Blend.One;
                                        GameHost.SpriteBatch.GraphicsDevice.RenderState.AlphaDestinationBlend = Blend.InverseSourceAlpha;
                                        started = true;
                                    }
                                }

                                // Kinds above NativeText draw only when they are SpriteText, glyph
                                // by glyph; NativeText and image kinds use the texture path below.
                                if (sprite.Kind > LayerElementType.NativeText)
                                {
                                    if (sprite.Kind == LayerElementType.SpriteText)
                                    {
                                        TextSprite2 textSprite = sprite as TextSprite2;

                                        // Each glyph sits at its stored X scaled from x on one
                                        // baseline. Under XNA, depth rises by 1e-05 per glyph so
                                        // later glyphs sort above earlier ones.
                                        for (int stringIndex = 0; stringIndex < textSprite.CharacterPositions.Count; stringIndex++)
                                        {
                                            sprite.Offset = new Vector2(textSprite.CharacterPositions[stringIndex].X * scaleFactor + x, y);

                                            if (GameHost.UseXna)
                                            {
                                                GameHost.SpriteBatch.Draw(textSprite.CharacterTextures[stringIndex].XnaTexture, sprite.Offset, null, sprite.displayColour,
                                                                          sprite.rotation, Vector2.Zero, scale, sprite.FlipEffects, sprite.DrawDepth + stringIndex * 1e-05f);
                                            }

                                            if (GameHost.UseOpenGl)
                                            {
                                                // The first blend function pair is used for isCulled
                                                // sprites and additive layers, the second otherwise,
                                                // matching the XNA blend choice.
                                                if (sprite.isCulled || AdditiveBlend)
                                                    Gl.glBlendFunc(770u, 1u);
                                                else
                                                    Gl.glBlendFunc(770u, 771u);

                                                textSprite.CharacterTextures[stringIndex].GlTexture.Draw(sprite.Offset, Vector2.Zero,
                                                                                                         sprite.displayColour,
                                                                                                         scale, sprite.rotation, null,
                                                                                                         SpriteEffects.None);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    SkinTexture texture = sprite.Texture;

                                    // found is checked again because empty text may have cleared
                                    // it. Adding origin * scale back to x, y gives the offset the
                                    // draw call expects, since Draw subtracts the origin again:
                                    // 268 + 32 = 300 in the earlier example.
                                    if (texture != null && !texture.IsDisposed && found)
                                    {
                                        position = new Vector2(x + position.X, y + position.Y);

                                        if (GameHost.UseXna && texture.XnaTexture != null)
                                        {
                                            GameHost.SpriteBatch.Draw(texture.XnaTexture, position,
                                                                      sourceRectangle, sprite.displayColour, sprite.rotation,
                                                                      origin, scale, sprite.DrawEffects, 0f);
                                        }

                                        if (GameHost.UseOpenGl && texture.GlTexture != null)
                                        {
                                            if (sprite.isCulled || AdditiveBlend)
                                                Gl.glBlendFunc(770u, 1u);
                                            else
                                                Gl.glBlendFunc(770u, 771u);

                                            texture.GlTexture.Draw(position, origin,
                                                                   sprite.displayColour,
                                                                   scale, sprite.rotation,
                                                                   sourceRectangle, sprite.DrawEffects);
                                        }

                                        // The area is capped at a fixed limit and divided by
                                        // SpriteRatio squared. Example: 200 × 100 at SpriteRatio 2
                                        // adds 5000.
                                        if (CountPixels)
                                            PixelCount += (int) (Math.Min(sprite.BlendMode.Width * sprite.BlendMode.Height, 786432f) / (GameHost.SpriteRatio * GameHost.SpriteRatio));
                                    }
                                }
                            }
                        }
                        else
                        {
                            sprite.isFinishedFlag = false;
                        }
                    }
                    else
                    {
                        sprite.isFinishedFlag = false;
                    }

                    // A sprite with no pending command that was not drawn, is not isFlipped and is
                    // not selected is removed and disposed if its Origin is None or ProcessQueue
                    // is on, e.g. a sprite faded to 0 whose commands have ended. Lowering i and
                    // listSize keeps the loop on the next sprite.
                    if (!startCommandPassed && !found && !sprite.isFlipped && !sprite.IsSelected)
                    {
                        if (sprite.Origin == RestartTarget.None || ProcessQueue)
                        {
                            Sprites.RemoveAt(i--);
                            listSize--;
                            sprite.Dispose();
                        }
                    }
                }

                // Closes the batch once all sprites are drawn.
                if (GameHost.UseXna && started)
                    GameHost.SpriteBatch.End();
            }
            catch
            {
                // Any exception in the loop is swallowed, and the rest of that frame's sprites are
                // not drawn. Under XNA the SpriteBatch is replaced so that a batch left open
                // cannot break later frames.
                if (GameHost.UseXna)
                {
                    GameHost.SpriteBatch.Dispose();
                    GameHost.SpriteBatch = new SpriteBatch(GameHost.GraphicsManager.GraphicsDevice);
                }
            }

            // The hovered sprite's assetName becomes the host tooltip, and IsFinished marks it as
            // hovered.
            if (ActiveSprite != null)
            {
                if (ActiveSprite.assetName != null)
                {
                    GameHost.ShowTooltip = true;
                    GameHost.Tooltip.Text = ActiveSprite.assetName;
                }

                if (!ActiveSprite.IsFinished)
                    ActiveSprite.IsFinished = true;
            }

            // Clears the hover marker of last frame's sprite when a different sprite, or none, won
            // this frame.
            if (s != null && s != ActiveSprite)
            {
                s.IsFinished = false;
            }
        }

        hoverFound = false;
    }

    /// <summary>
    /// Shifts Game-origin sprites' commands by the game time elapsed since LastTime, skipping
    /// commands that start more than 5000 after LastTime. Example: LastTime 1000 and Time 1300
    /// shift a command at 2000 to 2300 but leave one at 7000. LastTime is not updated, and the
    /// pending flag is cleared.
    /// </summary>
    internal void ApplyTimeShift()
    {
        if (!TimeShiftPending)
            return;

        if (GameHost.Time != LastTime)
        {
            int offset = GameHost.Time - LastTime;
            Sprites.FindAll(sprite => sprite.Origin == RestartTarget.Game).ForEach(sprite => sprite.transformations.ForEach(t =>
            {
                if (t.StartTime - LastTime > 5000)
                    return;
                t.StartTime += offset;
                t.EndTime += offset;
            }));
        }

        TimeShiftPending = false;
    }

    /// <summary>
    /// Only drawn, unclipped sprites with animations or reversal are tested. Detection runs when no
    /// hit, suppression or lock is in force, or when the sprite is active, or when
    /// ForceHitRegistration is on. A lower sequenceDuration beats the current candidate. Detached
    /// sprites use a circle: depth 64 at WindowRatio 1.5 gives radius 48 around Offset; others use
    /// their bounds.
    /// </summary>
    private void UpdateHover(AnimatedSprite2 sprite)
    {
        if (!sprite.isFinishedFlag || sprite.isClipped)
            return;

        if (sprite.hasAnimations || sprite.isReversed)
        {
            if (!HitRegistered && !savedHitRegistered && !IsSuppressed && !HoverLocked || (sprite.isActive || ForceHitRegistration))
            {
                float r = sprite.depth * GameHost.WindowRatio / 2f;
                if (InputManager.IsCursorVisible)
                {
                    if (!hoverFound || sprite.sequenceDuration < hoveredOrder)
                    {
                        if (!sprite.isDetached && sprite.BlendMode.Contains(InputManager.CursorPosition) ||
                            sprite.isDetached && Vector2.DistanceSquared(InputManager.CursorPosition, sprite.Offset) < r * r)
                        {
                            if (!ApplyClipOffset || ClipRect.Contains(InputManager.CursorPosition))
                            {
                                if (ActiveSprite != null)
                                {
                                    ActiveSprite.IsFinished = false;
                                }

                                hoverFound = true;
                                ActiveSprite = sprite;
                                hoveredOrder = sprite.sequenceDuration;

                                if (sprite.isActive && ForceHitRegistration)
                                    HitRegistered = true;

                                return;
                            }
                        }
                    }
                }

                // A sprite that was tested but not hit loses its hover marker.
                if (sprite.IsFinished)
                    sprite.IsFinished = false;

                return;
            }
        }

        if (sprite.IsFinished)
            sprite.IsFinished = false;
    }

    /// <summary>
    /// Returns the clock this sprite's commands run on: audio time for Audio origin, game time
    /// otherwise.
    /// </summary>
    internal static int GetDepth(AnimatedSprite2 s)
    {
        if (s.Origin != RestartTarget.Audio)
            return GameHost.Time;

        return Clock<int>.Read(AudioEngine.CurrentTime);
    }

    /// <summary>
    /// Takes v modulo 1999999 and divides by 1e7; 3,000,000 gives about 0.1. The modulo keeps v's
    /// sign, so negative input gives a negative result.
    /// </summary>
    internal static float NormalizeTime(float v)
    {
        return v % 1.999999e+06f / 1e+07f;
    }

    /// <summary>
    /// For non-negative v the result lies from 0.8 up to just below 1.0; 3,000,000 gives 0.9.
    /// </summary>
    internal static float ComputeHighTint(float v)
    {
        return 0.8f + (v % 6e+06f) / 3e+07f;
    }

    /// <summary>
    /// For non-negative input the result falls from 0.8 toward 0.2; 3,000,000 gives 0.5.
    /// </summary>
    internal static float ComputeLowTint(float amt)
    {
        return 0.8f - (amt % 6e+06f) / 1e+07f;
    }

    /// <summary>
    /// Quadratic curve that is fast at first and slow near the end: elapsed 5 of 10 from 0 to 100
    /// uses weight 0.25 toward s and gives 75. A zero duration returns the start value.
    /// </summary>
    internal static float EaseIn(float a, float s, float e, float d)
    {
        return d == 0 ? s : MathHelper.Lerp(e, s, (float) Math.Pow(1.0f - (a / d), 2.0f));
    }

    /// <summary>
    /// Quadratic curve that is slow at first: elapsed 5 of 10 from 0 to 100 gives 25. A zero
    /// duration returns the start value.
    /// </summary>
    internal static float EaseOut(float a, float s, float e, float d)
    {
        return d == 0 ? s : MathHelper.Lerp(s, e, (float) Math.Pow(a / d, 2.0f));
    }

    /// <summary>
    /// Straight-line blend: 5 of 10 from 0 to 100 gives 50; a zero duration returns min.
    /// </summary>
    internal static float LinearInterpolate(float value, float min, float max, int duration)
    {
        return duration == 0 ? min : MathHelper.Lerp(min, max, value / duration);
    }

    /// <summary>
    /// Fraction of the way from st to et, not clamped. The interpolation methods return before
    /// calling it when the span is zero.
    /// </summary>
    internal static float InverseLerp(double time, double st, double et)
    {
        return (float) ((time - st) / (et - st));
    }

    /// <summary>
    /// Equal colours, zero elapsed time or a zero span return the first colour. Channels are
    /// truncated to bytes: red 0 to 255 at 50 of 100 linear gives 127.5, which becomes 127.
    /// </summary>
    private static Color InterpolateColour(Color firstColor, Color secondColor, int value, int min, int max, FadeDirection type)
    {
        if (firstColor == secondColor)
            return firstColor;

        int vmin = value - min;
        int vmax = max - min;

        if (vmax == 0 || vmin == 0)
            return firstColor;

        switch (type)
        {
        case FadeDirection.In:
            return new Color((byte) EaseIn(vmin, firstColor.R, secondColor.R, vmax),
                             (byte) EaseIn(vmin, firstColor.G, secondColor.G, vmax),
                             (byte) EaseIn(vmin, firstColor.B, secondColor.B, vmax),
                             (byte) EaseIn(vmin, firstColor.A, secondColor.A, vmax));
        case FadeDirection.Out:
            return new Color((byte) EaseOut(vmin, firstColor.R, secondColor.R, vmax),
                             (byte) EaseOut(vmin, firstColor.G, secondColor.G, vmax),
                             (byte) EaseOut(vmin, firstColor.B, secondColor.B, vmax),
                             (byte) EaseOut(vmin, firstColor.A, secondColor.A, vmax));
        default:
            return new Color((byte) LinearInterpolate(value - min, firstColor.R, secondColor.R, max - min),
                             (byte) LinearInterpolate(value - min, firstColor.G, secondColor.G, max - min),
                             (byte) LinearInterpolate(value - min, firstColor.B, secondColor.B, max - min),
                             (byte) LinearInterpolate(value - min, firstColor.A, secondColor.A, max - min));
        }
    }

    internal static float InterpolateFloat(float firstValue, float secondValue, int time, int min, int max, FadeDirection type)
    {
        if (firstValue == secondValue) return firstValue;

        int vmin = time - min;
        int vmax = max - min;

        // At the exact start the first value is returned; a zero span returns the second value,
        // unlike the vector and colour versions.
        if (vmin == 0) return firstValue;
        if (vmax == 0) return secondValue;

        switch (type)
        {
        case FadeDirection.In:
            return EaseIn(vmin, firstValue, secondValue, vmax);
        case FadeDirection.Out:
            return EaseOut(vmin, firstValue, secondValue, vmax);
        default:
            return MathHelper.Lerp(firstValue, secondValue, InverseLerp(time, min, max));
        }
    }

    /// <summary>
    /// A zero span or zero elapsed time returns the first vector; the default case blends both axes
    /// with one linear fraction.
    /// </summary>
    internal static Vector2 InterpolateVector(Vector2 firstValue, Vector2 secondValue, double time, double min, float max, FadeDirection type)
    {
        float vmin = (float) (time - min);
        float vmax = (float) (max - min);

        if (vmax == 0 || vmin == 0)
            return firstValue;

        switch (type)
        {
        case FadeDirection.In:
            return new Vector2(EaseIn(vmin, firstValue.X, secondValue.X, vmax),
                               EaseIn(vmin, firstValue.Y, secondValue.Y, vmax));
        case FadeDirection.Out:
            return new Vector2(EaseOut(vmin, firstValue.X, secondValue.X, vmax),
                               EaseOut(vmin, firstValue.Y, secondValue.Y, vmax));
        default:
            return Vector2.Lerp(firstValue, secondValue, InverseLerp(time, min, max));
        }
    }

    /// <summary>
    /// Puts a caller-ordered batch into the list as one block; the batch's own order is kept rather
    /// than re-sorted.
    /// </summary>
    internal void ReorderSprites(List<AnimatedSprite2> list)
    {
        if (list == null || list.Count == 0)
            return;

        // The insertion point of the list's last element is the complement of a negative search
        // result, or the found index itself. Everything from there on is set aside, the list is
        // appended, and the tail is put back after it.
        int index = Sprites.BinarySearch(list[list.Count - 1], depthComparer);
        if (index < 0) index = ~index;
        List<AnimatedSprite2> temp = Sprites.GetRange(index, Sprites.Count - index);
        Sprites.RemoveRange(index, Sprites.Count - index);

        Sprites.AddRange(list);
        Sprites.AddRange(temp);
    }

    /// <summary>
    /// From the next DrawSprites call on, ClipRect is built from this base-coordinate rectangle
    /// scaled by WindowRatio.
    /// </summary>
    internal void SetViewRect(Rectangle r)
    {
        useCustomViewRect = true;
        ViewRect = r;
    }

    /// <summary>
    /// Copies the current hit flag so that hover stays blocked on non-active sprites even after
    /// HitRegistered is cleared.
    /// </summary>
    internal static void SaveHitState()
    {
        savedHitRegistered = HitRegistered;
    }

    /// <summary>
    /// One lock for all instances, so one layer's drawing blocks additions to any layer; re-entrant
    /// use on the same thread is fine.
    /// </summary>
    internal static object SyncLock = new object();
    /// <summary>
    /// Static and shared: changing these rectangles alters the clip of every instance that has not
    /// called SetViewRect.
    /// </summary>
    internal static Rectangle DefaultViewRect = new Rectangle(0, 0, GameHost.BaseWidth, GameHost.BaseHeight);
    internal static Rectangle AltViewRect = new Rectangle(0, 0, GameHost.BaseWidth, GameHost.BaseHeight);
}
