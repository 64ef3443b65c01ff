using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// A sprite that cycles through frames. FrameDelay is the time a frame shows, in 60ths of a
/// second; UpdateFrame, run before every draw, moves on to the frame due on the sprite's clock.
/// </summary>
internal class AnimatedSprite : AnimatedSprite2
{
    private SkinTexture[] textures;

    private int frame;

    private int frameStart;

    private bool visible = true;

    /// <summary>
    /// Frames shown for this many 60ths of a second each.
    /// </summary>
    internal double FrameDelay = 1;

    internal LoopMode LoopType = LoopMode.LoopForever;

    /// <summary>
    /// Whether frames advance; a stopped sprite keeps showing its current frame.
    /// </summary>
    internal bool IsPlaying = true;

    /// <summary>
    /// When StartAnimation last ran, or -1.
    /// </summary>
    internal int LoopStartTime = -1;

    /// <summary>
    /// Raised when Visible changes; the sender is the new value as a boxed bool.
    /// </summary>
    internal event EventHandler VisibilityStateChanged;

    internal AnimatedSprite(SkinTexture[] textures, FieldType layoutMode, Anchor anchor, RestartTarget origin, Vector2 position, float depth, bool alwaysDraw, Color colour)
        : this(textures, layoutMode, anchor, origin, position, depth, alwaysDraw, colour, null)
    {
    }

    internal AnimatedSprite(SkinTexture[] textures, FieldType layoutMode, Anchor anchor, RestartTarget origin, Vector2 position, float depth, bool alwaysDraw, Color colour, object tag)
        : base(textures != null && textures.Length > 0 ? textures[0] : null, layoutMode, anchor, origin, position, depth, alwaysDraw, colour, tag)
    {
        this.textures = textures;
        frameStart = SpriteManager3.GetDepth(this);
    }

    /// <summary>
    /// An animation of one frame, until Textures gives it more.
    /// </summary>
    internal AnimatedSprite(SkinTexture texture, FieldType layoutMode, Anchor anchor, RestartTarget origin, Vector2 position, float depth, bool alwaysDraw, Color colour, object tag)
        : this(texture != null ? new[] { texture } : null, layoutMode, anchor, origin, position, depth, alwaysDraw, colour, tag)
    {
    }

    /// <summary>
    /// The frames; setting them shows the first.
    /// </summary>
    internal SkinTexture[] Textures
    {
        get { return textures; }
        set
        {
            textures = value;
            frame = 0;
            frameStart = SpriteManager3.GetDepth(this);
            Texture = value != null && value.Length > 0 ? value[0] : null;
        }
    }

    /// <summary>
    /// The number of frames.
    /// </summary>
    internal int FrameCount
    {
        get { return textures != null ? textures.Length : 0; }
    }

    /// <summary>
    /// The index of the frame shown; setting it shows that frame from now on.
    /// </summary>
    internal int Iterator
    {
        get { return frame; }
        set
        {
            ShowFrame(value);
            frameStart = SpriteManager3.GetDepth(this);
        }
    }

    /// <summary>
    /// Paused: the opposite of IsPlaying.
    /// </summary>
    internal bool IsPaused
    {
        get { return !IsPlaying; }
        set { IsPlaying = !value; }
    }

    /// <summary>
    /// Whether the sprite manager may drop the sprite once nothing runs on it: the opposite of
    /// isFlipped, which keeps a sprite.
    /// </summary>
    internal bool IsDisposable
    {
        get { return !isFlipped; }
        set { isFlipped = !value; }
    }

    /// <summary>
    /// A hidden sprite is skipped by its sprite manager: not updated, drawn or removed.
    /// </summary>
    internal bool Visible
    {
        get { return visible; }
        set
        {
            if (visible == value)
            {
                return;
            }
            visible = value;
            isClipped = !value;
            if (VisibilityStateChanged != null)
            {
                VisibilityStateChanged(value, null);
            }
        }
    }

    /// <summary>
    /// Sets the time each frame shows, in milliseconds.
    /// </summary>
    internal void SetFrameDelay(double milliseconds)
    {
        FrameDelay = milliseconds / (1000d / 60);
    }

    internal void Play()
    {
        IsPlaying = true;
    }

    /// <summary>
    /// Plays from the first frame, from now.
    /// </summary>
    internal void StartAnimation()
    {
        ResetAnimation();
        IsPlaying = true;
        LoopStartTime = frameStart;
    }

    /// <summary>
    /// Goes back to the first frame.
    /// </summary>
    internal void ResetAnimation()
    {
        ShowFrame(0);
        frameStart = SpriteManager3.GetDepth(this);
    }

    /// <summary>
    /// Moves on to the frame due now. A LoopOnce animation stays on its last frame.
    /// </summary>
    internal void UpdateFrame()
    {
        if (textures == null || textures.Length == 0)
        {
            return;
        }

        int now = SpriteManager3.GetDepth(this);
        if (!IsPlaying)
        {
            frameStart = now;
            return;
        }

        double frameLength = Math.Max(FrameDelay, 0.001) * (1000d / 60);
        int passed = (int)((now - frameStart) / frameLength);
        if (passed <= 0)
        {
            return;
        }

        int next = frame + passed;
        if (next >= textures.Length)
        {
            next = LoopType == LoopMode.LoopOnce ? textures.Length - 1 : next % textures.Length;
        }
        frameStart += (int)(passed * frameLength);
        ShowFrame(next);
    }

    private void ShowFrame(int index)
    {
        if (textures == null || textures.Length == 0)
        {
            return;
        }
        frame = Math.Max(0, Math.Min(index, textures.Length - 1));
        if (Sprite != textures[frame])
        {
            // Frames belong to the frame set, so the previous one is not disposed as Texture's
            // setter would for an owned texture.
            Sprite = textures[frame];
            UpdateTextureSize();
            UpdateOrigin();
        }
    }

    /// <summary>
    /// The copy shares the frames and starts from the first.
    /// </summary>
    public override AnimatedSprite2 Clone()
    {
        AnimatedSprite clone = new AnimatedSprite(textures, LayoutMode, Anchor, Origin, InitialPosition, DrawDepth, isFlipped, Colour, Tag);
        clone.Origin2 = Origin2;
        clone.Position = Position;
        clone.Scale = Scale;
        clone.scaleValue = scaleValue;
        clone.isCulledOnScreen = isCulledOnScreen;
        clone.FrameDelay = FrameDelay;
        clone.LoopType = LoopType;
        clone.IsPlaying = IsPlaying;
        foreach (Transformation transformation in transformations)
        {
            if (!transformation.FromTrigger)
            {
                clone.transformations.Add(transformation.Clone());
            }
        }
        return clone;
    }
}
