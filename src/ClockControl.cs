using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

/// <summary>
/// The health bar of a play: health from 0 to 200 that hits raise and misses lower and that
/// drains as the track plays, shown as a background bar, a fill as wide as the displayed health
/// and a marker at the fill's end. The displayed health follows the health smoothly.
/// </summary>
internal class ClockControl
{
    internal const double MaxHealth = 200;

    protected readonly SpriteManager3 spriteManager;

    /// <summary>
    /// Every sprite of the bar, shown and hidden together.
    /// </summary>
    protected readonly List<AnimatedSprite2> RangeReferences = new List<AnimatedSprite2>();

    /// <summary>
    /// The bar's background.
    /// </summary>
    internal AnimatedSprite2 GameContext2;

    /// <summary>
    /// The fill, as wide as the displayed health.
    /// </summary>
    internal AnimatedSprite2 BarSprite;

    /// <summary>
    /// The marker at the fill's end.
    /// </summary>
    protected AnimatedSprite2 Host;

    /// <summary>
    /// The marker's looks while health is under half and under a quarter, shown in its place.
    /// </summary>
    protected AnimatedSprite2 osuGameplaySettingsReference;

    protected AnimatedSprite2 osuSkinReference;

    /// <summary>
    /// The glow over the fill while health is full.
    /// </summary>
    protected AnimatedSprite2 osuOnlineSettingsReference;

    internal double CurrentValue = MaxHealth;
    internal double DisplayedHealth = MaxHealth;

    /// <summary>
    /// Health drained a millisecond of real time while ForcedDrain is set.
    /// </summary>
    internal double DrainRate = 0.005;

    /// <summary>
    /// Health drained a millisecond of the track as it plays: the rate the key mode works out for
    /// its chart; the other modes set none.
    /// </summary>
    internal double TrackDrainRate;

    /// <summary>
    /// The track time from which the bar drains.
    /// </summary>
    internal int InitialOffset;

    /// <summary>
    /// Drains by the real time that passes, even while the track does not play.
    /// </summary>
    internal bool ForcedDrain;

    /// <summary>
    /// Until the first health is gained the bar does not drain (unless ForcedDrain is set).
    /// </summary>
    protected bool mFirstHit = true;

    /// <summary>
    /// Set while the bar is shown; Hide clears it only while this toggles it.
    /// </summary>
    internal bool IsShown = true;

    protected bool HideToggler = true;

    /// <summary>
    /// The health at the last OnEnter plus all health gained since.
    /// </summary>
    internal double huy = MaxHealth;

    private bool isVisible = true;
    private int lastTrackTime;
    private readonly Stopwatch frameClock = Stopwatch.StartNew();

    internal ClockControl(SpriteManager3 spriteManager)
    {
        this.spriteManager = spriteManager;
        GameContext2 = AddPart("scorebar-bg", Anchor.TopLeft, Vector2.Zero, 0.96f);
        BarSprite = AddPart("scorebar-colour", Anchor.TopLeft, new Vector2(3, 10), 0.97f);
        Host = AddPart("scorebar-ki", Anchor.Centre, new Vector2(3, 16), 0.98f);
        osuGameplaySettingsReference = AddPart("scorebar-kidanger", Anchor.Centre, Host.Position, 0.981f);
        osuSkinReference = AddPart("scorebar-kidanger2", Anchor.Centre, Host.Position, 0.982f);
        osuOnlineSettingsReference = AddPart("scorebar-marker", Anchor.TopLeft, BarSprite.Position, 0.975f);
        osuGameplaySettingsReference.Opacity = 0;
        osuSkinReference.Opacity = 0;
        osuOnlineSettingsReference.Opacity = 0;
        lastTrackTime = Clock<int>.Read(AudioEngine.CurrentTime);
    }

    private AnimatedSprite2 AddPart(string name, Anchor anchor, Vector2 position, float depth)
    {
        AnimatedSprite2 sprite = new AnimatedSprite2(GetTextureName(name), anchor, position, depth, true, Color.White);
        RangeReferences.Add(sprite);
        spriteManager.AddSprite(sprite);
        return sprite;
    }

    internal double HealthPercent
    {
        get { return CurrentValue / MaxHealth * 100; }
    }

    /// <summary>
    /// The health in whole points.
    /// </summary>
    protected int count300
    {
        get { return (int)Math.Round(CurrentValue); }
    }

    /// <summary>
    /// Where the marker is, across the screen.
    /// </summary>
    internal float huz
    {
        get { return Host.Position.X; }
    }

    /// <summary>
    /// Cleared when the play leaves the screen (it was passed); the bar then fades out.
    /// </summary>
    internal bool IsVisible
    {
        get { return isVisible; }
        set
        {
            if (isVisible == value)
                return;
            isVisible = value;
            if (!value)
            {
                foreach (AnimatedSprite2 sprite in RangeReferences)
                    sprite.FadeOut(700);
                OnDetached();
            }
        }
    }

    protected virtual SkinTexture GetTextureName(string name)
    {
        return SkinManager.LoadTexture(name, SkinSource.Osu | SkinSource.Skin);
    }

    protected virtual SkinTexture[] GetTextureNames(string name)
    {
        return SkinManager.LoadAnimation(name, SkinSource.Osu | SkinSource.Skin, true);
    }

    internal void Increase(double amount)
    {
        CurrentValue = Math.Min(MaxHealth, CurrentValue + amount);
        huy += amount;
        mFirstHit = false;
    }

    internal void Decrease(double amount)
    {
        CurrentValue = Math.Max(0, CurrentValue - amount);
    }

    /// <summary>
    /// Sets the health and the displayed health at once.
    /// </summary>
    internal void SetCurrent(double value)
    {
        CurrentValue = Math.Max(0, Math.Min(MaxHealth, value));
        DisplayedHealth = CurrentValue;
    }

    /// <summary>
    /// Sets the health; the displayed health follows.
    /// </summary>
    internal void SetHealth(double value)
    {
        CurrentValue = Math.Max(0, Math.Min(MaxHealth, value));
    }

    /// <summary>
    /// A new pass: full health, and the gained total starts over.
    /// </summary>
    internal virtual void OnEnter()
    {
        CurrentValue = MaxHealth;
        DisplayedHealth = MaxHealth;
        huy = MaxHealth;
        mFirstHit = true;
        ForcedDrain = false;
    }

    /// <summary>
    /// Back to the start of the play.
    /// </summary>
    internal void Reset()
    {
        OnEnter();
        SeekTo(Clock<int>.Read(AudioEngine.CurrentTime));
        OnActiveChanged(true);
        OnReset();
    }

    /// <summary>
    /// The play went back to its start.
    /// </summary>
    internal virtual void OnRewind()
    {
        Reset();
    }

    /// <summary>
    /// Drains from the track time on.
    /// </summary>
    protected void SeekTo(int time)
    {
        lastTrackTime = time;
    }

    /// <summary>
    /// Once a frame: drains by the track time that passed (or the real time, with ForcedDrain) and
    /// moves the displayed health on.
    /// </summary>
    internal virtual void Update()
    {
        double frame = frameClock.Elapsed.TotalMilliseconds;
        frameClock.Restart();
        int now = Clock<int>.Read(AudioEngine.CurrentTime);
        int passed = now - lastTrackTime;
        lastTrackTime = now;
        if (ForcedDrain)
            AdvanceTime(frame);
        else if (!mFirstHit && !AudioEngine.IsPaused && passed > 0 && now > InitialOffset)
            AdvanceTime(passed);
        AdvanceSpriteTime(frame);
    }

    /// <summary>
    /// Drains health for that many milliseconds.
    /// </summary>
    internal virtual void AdvanceTime(double timeDifference)
    {
        Decrease((ForcedDrain ? DrainRate : TrackDrainRate) * timeDifference);
    }

    /// <summary>
    /// Moves the displayed health toward the health, a tenth of the way each 16 ms.
    /// </summary>
    internal virtual void AdvanceSpriteTime(double timeDifference)
    {
        double step = Math.Min(1, timeDifference / 160);
        DisplayedHealth += (CurrentValue - DisplayedHealth) * step;
        if (Math.Abs(CurrentValue - DisplayedHealth) < 0.01)
            DisplayedHealth = CurrentValue;
    }

    /// <summary>
    /// Lays the fill and the marker out for the displayed health.
    /// </summary>
    internal void Draw()
    {
        float fraction = (float)(DisplayedHealth / MaxHealth);
        BarSprite.Scale = new Vector2(fraction, 1);
        Vector2 marker = new Vector2(BarSprite.Position.X + BarSprite.textureWidth * fraction, Host.Position.Y);
        Host.Position = marker;
        osuGameplaySettingsReference.Position = marker;
        osuSkinReference.Position = marker;
        bool danger = CurrentValue < MaxHealth / 2;
        bool danger2 = CurrentValue < MaxHealth / 4;
        Host.Opacity = danger ? 0 : 1;
        osuGameplaySettingsReference.Opacity = danger && !danger2 ? 1 : 0;
        osuSkinReference.Opacity = danger2 ? 1 : 0;
        osuOnlineSettingsReference.Opacity = CurrentValue >= MaxHealth ? 1 : 0;
    }

    internal void Flash(Color colour)
    {
        BarSprite.transformations.Add(new Transformation(colour, Color.White, GameHost.Time, GameHost.Time + 300));
    }

    /// <summary>
    /// The marker swells for a moment (health was gained).
    /// </summary>
    internal void Bulge()
    {
        Host.transformations.Add(new Transformation(TransformationType.Scale, 1.2f, 1f, GameHost.Time, GameHost.Time + 150));
    }

    /// <summary>
    /// A glint leaves the marker (health is nearly full).
    /// </summary>
    internal void Sparkle()
    {
        AnimatedSprite2 glint = new AnimatedSprite2(GetTextureName("scorebar-ki"), Anchor.Centre, Host.Position, 0.99f, false, Color.White);
        glint.isCulled = true;
        glint.transformations.Add(new Transformation(TransformationType.Fade, 0.6f, 0, GameHost.Time, GameHost.Time + 500));
        glint.transformations.Add(new Transformation(TransformationType.Scale, 1, 2, GameHost.Time, GameHost.Time + 500));
        spriteManager.AddSprite(glint);
    }

    internal void Show()
    {
        IsShown = true;
        foreach (AnimatedSprite2 sprite in RangeReferences)
            sprite.FadeIn(500);
        OnActiveChanged(false);
        OnStatusChange();
    }

    internal virtual void Hide()
    {
        if (!HideToggler)
            return;
        IsShown = false;
        foreach (AnimatedSprite2 sprite in RangeReferences)
            sprite.FadeOut(500);
        OnActiveChanged(false);
        OnStatusChange();
    }

    /// <summary>
    /// A click on the bar shows it.
    /// </summary>
    internal virtual void OnVisualClick()
    {
        Show();
    }

    /// <summary>
    /// Shows the bar afresh: its sprites fade in over the duration.
    /// </summary>
    protected void SortByRefresh(int duration)
    {
        foreach (AnimatedSprite2 sprite in RangeReferences)
            sprite.FadeIn(duration);
    }

    /// <summary>
    /// After Show and Hide.
    /// </summary>
    internal virtual void OnStatusChange()
    {
    }

    /// <summary>
    /// After the bar left the screen.
    /// </summary>
    internal virtual void OnDetached()
    {
    }

    /// <summary>
    /// After Show and Hide (force not set) and after Reset (force set).
    /// </summary>
    protected virtual void OnActiveChanged(bool force)
    {
    }

    /// <summary>
    /// After Reset.
    /// </summary>
    protected virtual void OnReset()
    {
    }
}
