/*
 * Extends the score counter so that each increase in the target count briefly shows the gained
 * amount as a red popup near the counter. The popup drifts in sideways, then rises and fades away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using System;

internal class ScorePopupCounter : ScoreCounter
{
    internal ScorePopupCounter(SpriteManager3 spriteManager)
        : base(spriteManager)
    {
        // Moves the accuracy text down by 80% of the main text's height. This relies on the
        // default base layout, which creates both texts.
        SecondaryText.Position.Y += TextSize.Y * 0.8f;
    }

    internal ScorePopupCounter(SpriteManager3 spriteManager, Vector2 position, bool alignRight, float scale, bool showMainText, bool showSecondaryText)
        : base(spriteManager, position, alignRight, scale, showMainText, showSecondaryText)
    {
    }

    internal override void SetTargetCount(int count)
    {
        // No popup is made while paused, but the target is still updated below.
        if (!GameplayComponent.IsPaused)
        {
            // Gain since the last target. For example, 150 to 200 shows "50". A zero or negative
            // change adds no popup.
            int num = count - TargetCount;
            if (num > 0)
            {
                Vector2 vector = new Vector2(10f, MainText.Position.Y + TextSize.Y);
                TextSprite2 popup = new TextSprite2(num.ToString(), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, SecondaryText.LayoutMode, Anchor.TopRight, RestartTarget.Game, vector, 0.95f, false, Microsoft.Xna.Framework.Graphics.Color.Red);
                popup.scaleValue = Scale * 0.8f;
                Container.AddSprite(popup);
                popup.FadeInFromZero(60);
                // Slides in horizontally from 10 units to a randomly chosen side during the first
                // 100 time units.
                popup.transformations.Add(new Transformation(vector + new Vector2(GameHost.Random.NextDouble() > 0.5 ? 10 : -10, 0f), vector, GameHost.Time, GameHost.Time + 100, FadeDirection.In));
                // From 300 to 420 after the change, the popup moves up 30 units while its opacity
                // goes from 1 to 0.
                popup.transformations.Add(new Transformation(vector, vector + new Vector2(0f, -30f), GameHost.Time + 300, GameHost.Time + 420, FadeDirection.Out));
                popup.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1f, 0f, GameHost.Time + 300, GameHost.Time + 420, FadeDirection.Out));
            }
        }
        base.SetTargetCount(count);
    }
}
