/*
 * Walks a displayed count, ComboCount, toward TargetCount by one step per RefreshCounter call, and
 * Add raises TargetCount. CounterText is the visible number, while CounterShadow receives each
 * newly formatted text and carries the burst effects. After stepping through PlayHitAnimation or
 * ResetOrDecrement, RefreshCounter copies the shadow's text onto CounterText. It pulses that text
 * when a shadow effect has started. Subclasses change layout, text and effects by overriding the
 * virtual members.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal class CounterBase
{
  protected readonly SpriteManager3 host;
  internal TextSprite2 CounterText;
  internal TextSprite2 CounterShadow;
  internal int ComboCount;
  internal int TargetCount;
  internal int ExtraCount;

  public CounterBase(SpriteManager3 a)
  {
    this.host = a;
    // InitializeSprites is virtual and called from this constructor, so a subclass override runs
    // before the subclass constructor body and must not rely on that subclass's fields.
    this.InitializeSprites();
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  protected virtual void InitializeSprites()
  {
    this.CounterText = new TextSprite2(this.GetCounterText(), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(2f, 472f), 0.92f, true, Color.TransparentWhite);
    // The origin sits 5/8 of the measured text height plus 9 below the top, so text 40 units high
    // gives an origin Y of 34.
    this.CounterText.Origin2 = new Vector2(0.0f, this.CounterText.MeasureText().Y * 0.625f + 9f);
    this.CounterText.scaleValue = 1.28f;
    this.CounterShadow = new TextSprite2(Module1.rx<string>(-2130743421), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(2f, 472f), 0.91f, true, Color.TransparentWhite);
    this.CounterShadow.Origin2 = new Vector2(3f, this.CounterShadow.MeasureText().Y * 0.625f + 9f);
    this.CounterShadow.isCulled = true;
    this.CounterShadow.scaleValue = 1.28f;
    // When play is paused or autopilot is on, the sprites are built but not handed to the host,
    // except in Taiko mode.
    if ((GameplayComponent.IsPaused || GameplayComponent.IsAutopilotEnabled) && GameplayComponent.PlayMode2 != osu_common.PlayModes.Taiko)
      return;
    this.host.AddSprite(this.CounterText);
    this.host.AddSprite(this.CounterShadow);
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  protected virtual string GetCounterText()
  {
    return this.ComboCount.ToString() + Module1.ry<string>(-817923416);
  }

  internal virtual void AnimateHide()
  {
    this.CounterText.FadeOut(1000);
    this.CounterText.MoveToWithEasing(this.CounterText.InitialPosition - new Vector2(80f, 0.0f), 1000, FadeDirection.Out);
  }

  internal virtual void AnimateShow()
  {
    this.CounterText.FadeIn(1000);
    this.CounterText.MoveToWithEasing(this.CounterText.InitialPosition, 1000, FadeDirection.In);
  }

  internal virtual void UpdatePulse()
  {
    // It fades in only from fully transparent and out only from fully opaque, so a fade already
    // under way is not restarted. Fading out also needs TargetCount at zero.
    if (this.ComboCount != 0 && this.CounterText.Opacity == 0.0f)
    {
      this.CounterText.FadeIn(120);
    }
    else
    {
      if (this.ComboCount != 0 || this.TargetCount != 0 || this.CounterText.Opacity != 1.0f)
        return;
      this.CounterText.FadeOut(120);
    }
  }

  /// <summary>
  /// Adds combo that was earned without being shown, as when play resumes part way in.
  /// </summary>
  internal void Add(int count)
  {
    this.TargetCount += count;
  }

  internal void ResetCounts()
  {
    this.TargetCount = 0;
    this.ComboCount = 0;
  }

  internal virtual void RefreshCounter()
  {
    // The count moves one step per call: with ComboCount 2 and TargetCount 5, three refreshes each
    // add one through PlayHitAnimation.
    if (this.ComboCount > this.TargetCount)
    {
      this.ResetOrDecrement(this.TargetCount);
    }
    else
    {
      if (this.ComboCount < this.TargetCount)
        this.PlayHitAnimation(this.TargetCount);
    }
    this.CounterShadow.Text = this.GetCounterText();
    if (this.CounterShadow.transformations.Count > 0)
    {
      Transformation first = this.CounterShadow.transformations[0];
      // The pulse fires only if the first shadow transformation starts before now plus 140 ms and
      // the displayed text actually differs.
      if (first.StartTime < GameHost.Time + 140 && this.CounterText.Text != this.CounterShadow.Text)
      {
        this.ApplyScalePulse();
      }
    }
    else
    {
      if (this.CounterText.Text == this.CounterShadow.Text)
        return;
      this.CounterText.Text = this.CounterShadow.Text;
    }
  }

  private void ApplyScalePulse()
  {
    this.CounterText.Text = this.CounterShadow.Text;
    this.CounterText.transformations.RemoveAll(t => t.Type == TransformationType.Scale);
    Transformation grow = new Transformation(TransformationType.Scale, 1.28f, 1.4f, GameHost.Time, GameHost.Time + 50);
    grow.Easing = FadeDirection.Out;
    this.CounterText.transformations.Add(grow);
    Transformation shrink = new Transformation(TransformationType.Scale, 1.4f, 1.28f, GameHost.Time + 50, GameHost.Time + 100);
    shrink.Easing = FadeDirection.In;
    this.CounterText.transformations.Add(shrink);
  }

  protected virtual void PlayHitAnimation(int a)
  {
    ++this.ComboCount;
    if (this.CounterText.Text != this.CounterShadow.Text)
      this.ApplyScalePulse();
    // Only tag-1 transformations are replaced, so quick repeated hits restart the burst without
    // removing other effects on the shadow.
    this.CounterShadow.transformations.RemoveAll(t => t.TagNumeric == 1);
    Transformation scale = new Transformation(TransformationType.Scale, 2f, 1.28f, GameHost.Time, GameHost.Time + 300);
    Transformation fade = new Transformation(TransformationType.Fade, 0.6f, 0.0f, GameHost.Time, GameHost.Time + 300);
    scale.TagNumeric = 1;
    fade.TagNumeric = 1;
    this.CounterShadow.transformations.Add(scale);
    this.CounterShadow.transformations.Add(fade);
  }

  protected virtual void ResetOrDecrement(int a)
  {
    // With a target of zero and GameHost.IsActive2 set, the count drains by one per refresh (5 to
    // 4). Any other drop snaps it to zero, and RefreshCounter then climbs back toward the target.
    if (a == 0 && GameHost.IsActive2)
    {
      --this.ComboCount;
    }
    else
    {
      this.ComboCount = 0;
    }
  }
}
