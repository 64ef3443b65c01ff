/*
 * Fades hit objects that are far from the current time to dimmed colours and brings them back to
 * full colour as they come near, and stops the slider sounds when playback idles. After the base
 * visibility step, each object's IsDimmed flag records its state, so a fade starts only when that
 * state changes.
 */
using Microsoft.Xna.Framework.Graphics;
using System;

internal class FlashingRenderer : BeatmapData
{
    public FlashingRenderer()
        : base()
    {
    }

    internal override HitObjectFactory CreateHitFactory()
    {
        return new DefaultRenderState(this);
    }

    internal override void PauseChannelsWhenIdle()
    {
        base.PauseChannelsWhenIdle();
        // Outside alternate mode, both slide channels are paused together if either one is still
        // playing.
        if (!GameplayComponent.IsAlternateMode)
        {
            if (Un4seen.Bass.BASSActive.BASS_ACTIVE_PLAYING == Un4seen.Bass.Bass.BASS_ChannelIsActive(AudioEngine.WhistleSlideChannel) || Un4seen.Bass.BASSActive.BASS_ACTIVE_PLAYING == Un4seen.Bass.Bass.BASS_ChannelIsActive(AudioEngine.SlideChannel))
            {
                Un4seen.Bass.Bass.BASS_ChannelPause(AudioEngine.SlideChannel);
                Un4seen.Bass.Bass.BASS_ChannelPause(AudioEngine.WhistleSlideChannel);
            }
        }
    }

    protected override void UpdateVisibility(HitObject O)
    {
        base.UpdateVisibility(O);
        if (!O.IsRemoved)
        {
            // Since && binds tighter than ||, an object stays lit when the cursor is hidden, or
            // when it ends after now and starts less than 400 ms ahead.
            if (GameplayComponent.IsCursorHidden || O.EndTime > Clock<int>.Read(AudioEngine.CurrentTime) && O.StartTime < Clock<int>.Read(AudioEngine.CurrentTime) + 400)
            {
                if (O.IsDimmed)
                {
                    for (int i = 0; i < O.SpriteCollection.Count; i++)
                    {
                        Color colour = O.UseGrayColour ? GrayColour : O.Colour;

                        // Sprites whose Lifetime is 0 are faded to plain white rather than to the
                        // object's colour, here and in the dimmed branch.
                        O.SpriteCollection[i].FadeColourTo(O.SpriteCollection[i].Lifetime == 0 ? Color.White : colour, 60);
                    }
                }

                O.IsDimmed = false;
                return;
            }
            else if (!O.IsDimmed)
            {
                for (int i = 0; i < O.SpriteCollection.Count; i++)
                {
                    Color colour = 
                        O.UseGrayColour ? 
                        DarkGrayColour : O.DimmedColour;

                    O.SpriteCollection[i].FadeColourTo(O.SpriteCollection[i].Lifetime == 0 ? DimmedWhite : colour, 60);
                }

                O.IsDimmed = true;
            }
        }
    }

    static Color GrayColour = Color.Gray;
    /// <summary>
    /// Each channel of Gray is scaled by 0.75, so 128 becomes 96.
    /// </summary>
    static Color DarkGrayColour = new Color((byte)Math.Max(0, GrayColour.R * 0.75f),
                                (byte)Math.Max(0, GrayColour.G * 0.75f),
                                (byte)Math.Max(0, GrayColour.B * 0.75f),
                                255);
}
