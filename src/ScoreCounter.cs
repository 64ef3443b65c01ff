/*
 * Draws a score counter and an accuracy readout as two skinned text sprites that ease toward
 * target values instead of jumping to them. Callers set TargetCount through SetTargetCount and
 * TargetAccuracy through SetAccuracy, and calling UpdateDisplay repeatedly moves the shown numbers
 * one step closer each call. The constructor sizes and stacks the texts, and ResetTransforms fades
 * them out.
 */
using Microsoft.Xna.Framework;
using osu;
using osu_common;
using System;
using System.Linq;

internal class ScoreCounter
{
    /// <summary>
    /// Sprite manager the texts are added to, kept so subclasses can add more sprites to the same
    /// place.
    /// </summary>
    protected readonly SpriteManager3 Container;

    protected readonly TextSprite2 MainText;

    protected readonly TextSprite2 SecondaryText;

    /// <summary>
    /// Count shown on screen right now, which trails TargetCount.
    /// </summary>
    private int displayedCount;

    /// <summary>
    /// Accuracy shown on screen right now, which trails TargetAccuracy.
    /// </summary>
    private double displayedAccuracy;

    internal int TargetCount;

    internal double TargetAccuracy;

    /// <summary>
    /// Point just right of the accuracy text and halfway down it: its scaled width plus 24, and
    /// half its scaled height. It is only set when the accuracy text is created.
    /// </summary>
    internal Vector2 SecondaryTextPosition;

    /// <summary>
    /// Scaled size of the main text, used to place the text below it. It stays zero when the main
    /// text is not shown.
    /// </summary>
    protected Vector2 TextSize;

    protected float Scale;

    /// <summary>
    /// Default layout: right-aligned at (6, 0), scale 0.96, with both texts.
    /// </summary>
    internal ScoreCounter(SpriteManager3 spriteManager)
        : this(spriteManager, new Vector2(6f, 0f), true, 0.96f, true, true)
    {
    }

    internal ScoreCounter(SpriteManager3 spriteManager, Vector2 position, bool alignRight, float scale, bool showMainText, bool showSecondaryText)
    {
        Container = spriteManager;
        Scale = scale;
        // Running Y position, so the accuracy text goes below the main text when both are shown.
        float num = position.Y;
        TextSize = Vector2.Zero;
        if (showMainText)
        {
            MainText = new TextSprite2(Module1.rw<string>(270240104), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, (FieldType)(alignRight ? 5 : 3), alignRight ? Anchor.TopRight : Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 0f), 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.White);
            MainText.TextShadow = true;
            TextSize = MainText.GetInitialOffset() * 0.625f * scale;
            MainText.Position = new Vector2(position.X, num);
            MainText.scaleValue = scale;
            num += TextSize.Y;
        }
        if (showSecondaryText)
        {
            SecondaryText = new TextSprite2(Module1.rw<string>(-212685439), SkinManager.Current.ScoreFont, SkinManager.Current.ScoreFontOverlap, (FieldType)(alignRight ? 5 : 3), alignRight ? Anchor.TopRight : Anchor.TopLeft, RestartTarget.Game, new Vector2(0f, 0f), 0.95f, true, Microsoft.Xna.Framework.Graphics.Color.White);
            // Accuracy text is drawn at 60% of the given scale when it sits under the main text,
            // and at full scale when it is alone.
            SecondaryText.scaleValue = scale * (showMainText ? 0.6f : 1f);
            SecondaryText.TextShadow = true;
            SecondaryText.Position = new Vector2(position.X, num);
            SecondaryTextPosition = SecondaryText.Position + new Vector2(SecondaryText.GetInitialOffset().X * 0.625f * SecondaryText.scaleValue + 24f, SecondaryText.GetInitialOffset().Y * 0.625f * SecondaryText.scaleValue / 2f);
        }
        // Sprites are only added when the game is not paused and autopilot is off. Otherwise the
        // texts exist but are never drawn.
        if (!GameplayComponent.IsPaused && !GameplayComponent.IsAutopilotEnabled)
        {
            spriteManager.AddSprite(MainText);
            spriteManager.AddSprite(SecondaryText);
        }
    }

    internal void UpdateDisplay()
    {
        if (GameHost.IsActive2)
        {
            if (SecondaryText != null)
            {
                // The gap shrinks by half each call, with a step of at least 0.01, and the result
                // is rounded to two places. For example, shown 90 with target 94 steps to 92, then
                // 93, then 93.5. The 0.005 dead band stops it once both values match to two
                // places.
                if ((displayedAccuracy - TargetAccuracy) <= -0.005)
                {
                    displayedAccuracy = Math.Round(displayedAccuracy + Math.Max(0.01, (TargetAccuracy - displayedAccuracy) / 2.0), 2);
                    SecondaryText.Text = string.Format(Module1.ry<string>(6107159), displayedAccuracy);
                }
                else if ((displayedAccuracy - TargetAccuracy) >= 0.005)
                {
                    displayedAccuracy = Math.Round(displayedAccuracy - Math.Max(0.01, (displayedAccuracy - TargetAccuracy) / 2.0), 2);
                    SecondaryText.Text = string.Format(Module1.rz<string>(-138880288), displayedAccuracy);
                }
            }
            if (MainText != null && displayedCount < TargetCount && GameHost.IsActive2)
            {
                // The count moves up by a quarter of the gap, and by at least 1, so it never
                // overshoots. For example, 0 toward 100 goes 25, 43, and so on. The shown count
                // never goes down.
                displayedCount += Math.Max(1, (TargetCount - displayedCount) / 4);
                MainText.Text = string.Format(Module1.sa<string>(-973863581), displayedCount);
            }
        }
    }

    internal virtual void SetTargetCount(int count)
    {
        TargetCount = count;
    }

    internal void SetAccuracy(float accuracy)
    {
        // Rounded to two places so UpdateDisplay can land on it exactly.
        TargetAccuracy = Math.Round(accuracy, 2);
    }

    internal void ResetTransforms()
    {
        if (MainText != null)
        {
            MainText.FadeOut(0);
        }
        if (SecondaryText != null)
        {
            SecondaryText.FadeOut(0);
        }
    }
}
