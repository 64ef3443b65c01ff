/*
 * Drives a clock-style sprite that scales and spins into place over its first second, then runs
 * its base time at a reduced rate and shows a pulsing overlay while count300 equals 200. Both
 * time-advance paths scale the elapsed time and then call UpdatePulse. UpdatePulse compares the
 * current state with isMaxed, so the overlay is built or removed only when that state changes.
 * While the overlay is shown, Host is culled and a clone of GameContext2 takes its place.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Graphics.Sprites;

//classic sprites
internal class PulseSprite : ClockControl
{
    /// <summary>
    /// Holds the last result of count300 == 200, so UpdatePulse acts only when that result changes.
    /// </summary>
    bool isMaxed = false;
    private List<AnimatedSprite2> displayExplosion = new List<AnimatedSprite2>();

    internal PulseSprite(SpriteManager3 a)
        : base(a)
    {
        mFirstHit = false;

        // Places Host to the right of GameContext2 by its texture width times SpriteRatio, and
        // keeps Host's current Y.
        Host.Position = new Vector2(GameContext2.Position.X + GameContext2.textureWidth * GameHost.SpriteRatio, Host.Position.Y);

        // Grows from scale 0 to 1 while rotation goes from -4 to 0 over the same 1000 ms.
        Host.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 0, 1, GameHost.Time, GameHost.Time + 1000, FadeDirection.In));
        Host.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Rotation, -4, 0, GameHost.Time, GameHost.Time + 1000, FadeDirection.In));
    }

    internal override void OnStatusChange()
    {

    }

    internal override void OnDetached()
    {

    }

    protected override void OnActiveChanged(bool force)
    {
        if (!force)
        {
            // Forced changes leave the overlay sprites as they are.
            displayExplosion.ForEach(c => c.FadeOut(100));
        }
        base.OnActiveChanged(force);
    }

    internal override void AdvanceTime(double timeDifference)
    {
        // Elapsed time is scaled by 0.06 before base processing, so 100 becomes 6.
        base.AdvanceTime(timeDifference * 0.06);

        UpdatePulse();
    }

    /// <summary>
    /// A method to be defined by the child class telling it what the sprite name is.
    /// </summary>
    protected override SkinTexture GetTextureName(string name)
    {
        return SkinManager.LoadTexture(name, true, false, true, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin);
    }

    /// <summary>
    /// A method to be defined by the child class telling it what the sprite names are.
    /// </summary>
    protected override SkinTexture[] GetTextureNames(string name)
    {
        return SkinManager.LoadAnimation(name, osu_common.SkinSource.Osu | osu_common.SkinSource.Skin, true);
    }

    protected override void OnReset()
    {
    }

    private void UpdatePulse()
    {
        if (!GameplayComponent.IsPaused)
        {
            // When the state has not changed, nothing happens, so repeated calls don't add more
            // overlays.
            if ((count300 == 200) == isMaxed)
                return;

            isMaxed = count300 == 200;

            if (isMaxed)
            {
                AnimatedSprite2 sprite = GameContext2.Clone();
                sprite.isCulled = true;
                sprite.DrawDepth += 0.01f;
                sprite.isLooping = true;

                {
                    // Two looping fades make one pulse: 0.2 to 1 in the first second, then 1 to
                    // 0.12 in the next, each with a LoopDelay of 1000.
                    Transformation trans = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0.2f, 1, GameHost.Time, GameHost.Time + 1000);
                    trans.Loop = true;
                    trans.LoopDelay = 1000;
                    sprite.transformations.Add(trans);
                }

                {
                    Transformation trans = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1, .12f, GameHost.Time + 1000, GameHost.Time + 2000);
                    trans.Loop = true;
                    trans.LoopDelay = 1000;
                    sprite.transformations.Add(trans);
                }

                displayExplosion.Add(sprite);

                Host.isCulled = true;

                displayExplosion.Add(sprite);
                spriteManager.AddSpriteList(displayExplosion);

            }
            else
            {
                displayExplosion.ForEach(c =>
                {
                    c.FadeOut(50);
                    c.isFlipped = false;
                });
                // Clearing the list lets the next change to the maxed state start from empty.
                displayExplosion.Clear();
                Host.isCulled = false;
            }
        }
    }

    internal override void AdvanceSpriteTime(double timeDifference)
    {
        base.AdvanceSpriteTime(timeDifference * 0.06);

        UpdatePulse();
    }

    internal override void OnRewind()
    {
        base.OnRewind();
        // After the base rewind, playback restarts from time zero.
        SeekTo(0);
    }
}
