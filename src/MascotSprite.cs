using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The drum-mode mascot: an animation per mood (idle, kiai, fail, clear) from the skin's
/// mascot frames, drawn by a sprite manager of its own (btm). A mood set for one go plays once
/// and then the previous mood comes back.
/// </summary>
internal class MascotSprite : IDisposable
{
    private const int FrameDelay = 100;

    /// <summary>
    /// The sprite manager the mascot is drawn by.
    /// </summary>
    internal readonly SpriteManager3 btm = new SpriteManager3(true);

    private AnimatedSprite sprite;

    private ScoreStatus status = ScoreStatus.None;

    private ScoreStatus lastingStatus = ScoreStatus.Idle;

    private bool once;

    private int onceEnd;

    private Vector2 position;

    /// <summary>
    /// Where the mascot stands, in design units.
    /// </summary>
    internal Vector2 Position
    {
        get { return position; }
        set
        {
            position = value;
            if (sprite != null)
            {
                sprite.Position = value;
                sprite.InitialPosition = value;
            }
        }
    }

    /// <summary>
    /// Creates the mascot's sprite, idle.
    /// </summary>
    internal void __n249e5513a4f2e8cff5c7075a()
    {
        if (sprite != null)
        {
            return;
        }
        sprite = new AnimatedSprite(null, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, position, 0.5f, true, Color.White);
        sprite.SetFrameDelay(FrameDelay);
        btm.AddSprite(sprite);
        eso(ScoreStatus.Idle, false);
    }

    /// <summary>
    /// Changes the mood. With once, the mood's animation plays one time and then the previous
    /// lasting mood returns.
    /// </summary>
    internal void eso(ScoreStatus newStatus, bool once)
    {
        if (sprite == null)
        {
            return;
        }
        if (!once)
        {
            lastingStatus = newStatus;
            if (this.once)
            {
                return;
            }
        }
        if (newStatus == status && !once)
        {
            return;
        }

        status = newStatus;
        this.once = once;
        sprite.Textures = SkinManager.LoadAnimation(FramesName(newStatus));
        sprite.LoopType = once ? LoopMode.LoopOnce : LoopMode.LoopForever;
        sprite.StartAnimation();
        onceEnd = GameHost.Time + FrameDelay * sprite.Textures.Length;
    }

    private static string FramesName(ScoreStatus status)
    {
        switch (status)
        {
            case ScoreStatus.Kiai:
                return "mascot-kiai";
            case ScoreStatus.Fail:
            case ScoreStatus.Lose:
                return "mascot-fail";
            case ScoreStatus.Clear:
            case ScoreStatus.Win:
                return "mascot-clear";
            default:
                return "mascot-idle";
        }
    }

    /// <summary>
    /// Per frame: a mood played once gives way to the lasting mood when its frames are through.
    /// </summary>
    internal void Update()
    {
        if (once && GameHost.Time >= onceEnd)
        {
            once = false;
            status = ScoreStatus.None;
            eso(lastingStatus, false);
        }
    }

    /// <summary>
    /// Draws the mascot.
    /// </summary>
    internal void __nd92bb00643a88677416cdf13()
    {
        btm.DrawSprites();
    }

    public void Dispose()
    {
        btm.Dispose();
    }
}
