/*
 * Shows the current combo as centred text, gives it a vertical pulse on each hit and, in alternate
 * mode, tints it toward a warning yellow. When a combo above 20 is reset, it spawns a red copy of
 * the number that grows and fades out. Both warning colours come from the current skin's colour
 * table, with built-in fallbacks when the skin does not define them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;

internal class ComboFlashScreen : CounterBase
{
    private Color colourWarningYellow;
    private Color colourWarningRed;
    private bool forcedVisibleState = false;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public ComboFlashScreen(SpriteManager3 spriteManager) : base(spriteManager)
    {
        CounterText.Position = new Vector2(ColumnLayout.ColumnPadding + ColumnLayout.FullWidth / 2, 111);
        CounterText.Origin2 = Vector2.Zero;
        CounterText.Anchor = Anchor.Centre;
        // If the skin has no entry for this key, the yellow falls back to RGB (255, 199, 51); the
        // red below falls back to Color.Red.
        if (!SkinManager.Current.ColorsOption.TryGetValue(Module1.ry<string>(350128425), out colourWarningYellow))
            colourWarningYellow = new Color(255, 199, 51);
        if (!SkinManager.Current.ColorsOption.TryGetValue(Module1.ry<string>(-255492651), out colourWarningRed))
            colourWarningRed = Color.Red;
    }

    protected override string GetCounterText()
    {
        return ComboCount.ToString();
    }

    internal override void AnimateShow()
    {
        CounterText.FadeIn(500);
    }

    internal override void AnimateHide()
    {
        CounterText.FadeOut(500);
    }

    internal override void RefreshCounter()
    {
        base.RefreshCounter();
        // On the fall-through path the flag is cleared. So while alternate mode stays on,
        // successive refreshes take turns: one adds a 300 ms white-to-yellow fade, and the next
        // resets the colour to white.
        if (GameplayComponent.IsAlternateMode && !forcedVisibleState)
        {
            forcedVisibleState = true;
            CounterText.transformations.Add(new Transformation(Color.White, colourWarningYellow, GameHost.Time, GameHost.Time + 300));
            return;
        }
        forcedVisibleState = false;
        CounterText.Colour = Color.White;
    }

    protected override void PlayHitAnimation(int value)
    {
        ComboCount++;
        CounterText.Text = CounterShadow.Text;
        // Pulses are tagged 1, so only the earlier pulse is removed. Rapid hits restart the scale
        // animation instead of stacking several scale transforms.
        CounterText.transformations.RemoveAll(t => t.TagNumeric == 1);
        // The Y scale drops from 1.4 to 1 over 300 ms while X stays at 1, so each hit briefly
        // stretches the digits vertically.
        Transformation change = new Transformation(TransformationType.VectorScale, new Vector2(1, 1.4f), new Vector2(1, 1), GameHost.Time, GameHost.Time + 300);
        change.Easing = FadeDirection.In;
        change.TagNumeric = 1;
        CounterText.transformations.Add(change);
    }

    protected override void ResetOrDecrement(int value)
    {
        base.ResetOrDecrement(value);
        // ComboCount is read after the base call. The flash appears only when value is 0 and that
        // count is above 20.
        if (value == 0 && ComboCount > 20)
        {
            var flash = new TextSprite2(CounterText.Text, SkinManager.Current.ComboFont, SkinManager.Current.ComboFontOverlap, FieldType.Standard, Anchor.Centre, RestartTarget.Game, Vector2.Zero, 0.915f, true, colourWarningRed)
            {
                Position = CounterText.Position,
                Origin2 = Vector2.Zero
            };
            // Over 200 ms the copy fades from 0.8 to 0 opacity and scales from 1 to 4. It is added
            // to the host rather than to the counter, so it animates independently of the counter
            // text.
            flash.transformations.Add(new Transformation(TransformationType.Fade, 0.8f, 0, GameHost.Time, GameHost.Time + 200));
            flash.transformations.Add(new Transformation(TransformationType.Scale, 1, 4, GameHost.Time, GameHost.Time + 200));
            host.AddSprite(flash);
        }
    }
}
