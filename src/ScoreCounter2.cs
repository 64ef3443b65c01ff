/*
 * Shows the bare count centred at (2, 240) and flashes each step: the number pops from scale 2 to
 * 1, stays up for a second and then fades, while the shadow grows and fades behind it. The base
 * pulse, show and hide behaviour is turned off, and a drop in the count fades the number out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal class ScoreCounter2 : CounterBase
{
  internal ScoreCounter2(SpriteManager3 a)
    : base(a)
  {
  }

  protected override void InitializeSprites()
  {
    this.CounterText = new TextSprite2(this.GetCounterText(), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(2f, 240f), 0.9f, true, Color.TransparentWhite);
    this.CounterShadow = new TextSprite2("", SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(2f, 240f), 0.91f, true, Color.TransparentWhite);
    this.CounterShadow.isCulled = true;
    // Unlike the base, there is no Taiko exception here: paused or autopilot play never registers
    // these sprites.
    if (GameplayComponent.IsPaused || GameplayComponent.IsAutopilotEnabled)
      return;
    this.host.AddSprite(this.CounterText);
    this.host.AddSprite(this.CounterShadow);
  }

  protected override string GetCounterText()
  {
    return this.ComboCount.ToString();
  }

  internal override void AnimateShow()
  {
  }

  internal override void AnimateHide()
  {
  }

  internal override void UpdatePulse()
  {
  }

  protected override void ResetOrDecrement(int a)
  {
    base.ResetOrDecrement(a);
    this.CounterText.FadeOut(100);
  }

  protected override void PlayHitAnimation(int a)
  {
    ++this.ComboCount;
    this.CounterText.Text = this.CounterShadow.Text;
    this.CounterText.Opacity = 1f;
    // Clears every transformation, not only the tagged ones, so a pending fade-out from an earlier
    // hit cannot hide the new number.
    this.CounterText.transformations.Clear();
    Transformation scale = new Transformation(TransformationType.Scale, 2f, 1f, GameHost.Time, GameHost.Time + 300);
    scale.Easing = FadeDirection.In;
    scale.TagNumeric = 1;
    this.CounterText.transformations.Add(scale);
    // The fade starts 1000 ms after the hit and lasts 300 ms, so the number disappears 1.3 s after
    // the last step unless another hit clears it first.
    Transformation fade = new Transformation(TransformationType.Fade, 1f, 0.0f, GameHost.Time + 1000, GameHost.Time + 1300);
    fade.TagNumeric = 1;
    this.CounterText.transformations.Add(fade);
    this.CounterShadow.transformations.RemoveAll(t => t.TagNumeric == 1);
    Transformation shadowScale = new Transformation(TransformationType.Scale, 2f, 2.4f, GameHost.Time, GameHost.Time + 400);
    shadowScale.Easing = FadeDirection.In;
    Transformation shadowFade = new Transformation(TransformationType.Fade, 0.7f, 0.0f, GameHost.Time, GameHost.Time + 400);
    shadowScale.TagNumeric = 1;
    shadowFade.TagNumeric = 1;
    this.CounterShadow.transformations.Add(shadowScale);
    this.CounterShadow.transformations.Add(shadowFade);
  }

  internal void SetHorizontalPosition(float a)
  {
    // Refreshes the counts and text first, then moves both sprites to the new X so they stay
    // aligned.
    base.RefreshCounter();
    this.CounterText.Position.X = a;
    this.CounterShadow.Position.X = a;
  }
}
