/*
 * Shows the bare count at a fixed spot, scaled to 0.8. Each step gets a short vertical stretch in
 * place of the base shadow burst. The show and hide animations do nothing.
 */
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;

internal class ComboCounter : CounterBase
{
  internal ComboCounter(SpriteManager3 a)
    : base(a)
  {
    // The base constructor has already built and registered both sprites through
    // InitializeSprites, so the values set here replace the ones set there.
    this.CounterText.Position = new Vector2(53f, 211f);
    this.CounterText.InitialPosition = new Vector2(53f, 211f);
    this.CounterText.Origin2 = Vector2.Zero;
    this.CounterShadow.Position = new Vector2(53f, 211f);
    this.CounterShadow.Origin2 = Vector2.Zero;
    this.CounterText.scaleValue = 0.8f;
    this.CounterShadow.scaleValue = 0.8f;
    this.CounterText.Anchor = Anchor.BottomCentre;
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

  protected override void PlayHitAnimation(int a)
  {
    ++this.ComboCount;
    this.CounterText.Text = this.CounterShadow.Text;
    this.CounterText.transformations.RemoveAll(t => t.TagNumeric == 1);
    Transformation stretch = new Transformation(TransformationType.VectorScale, new Vector2(1f, 1.4f), new Vector2(1f, 1f), GameHost.Time, GameHost.Time + 300);
    stretch.Easing = FadeDirection.In;
    stretch.TagNumeric = 1;
    this.CounterText.transformations.Add(stretch);
  }
}
