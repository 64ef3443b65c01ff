/*
 * Fades in any slider that is in progress and marks it active, and pauses the slide sounds on idle
 * only when no slider was marked. At fast tempos, repeat hits are applied once per object as it
 * passes the click window. AddObject and RemoveDuplicate drop an existing object that covers the
 * same span at the same X.
 */
using Microsoft.Xna.Framework.Graphics;
using osu_common.Libraries.NetLib;
using System;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassFx;
using Un4seen.BassWasapi;

internal class PlaybackSegmentRenderer : BeatmapData
{
    bool sliderActive;

    public PlaybackSegmentRenderer()
        : base()
    {
    }

    internal override HitObjectFactory CreateHitFactory()
    {
        return new DefaultRenderState(this);
    }

    internal override void PauseChannelsWhenIdle()
    {
        // The flag is cleared before the base call and is set only for an in-progress slider in
        // UpdateVisibility, so the check below pauses sound only if nothing set it during that
        // call.
        sliderActive = false;
        base.PauseChannelsWhenIdle();
        if (!sliderActive)
        {
            if (BASSActive.BASS_ACTIVE_PLAYING == Bass.BASS_ChannelIsActive(AudioEngine.WhistleSlideChannel) || BASSActive.BASS_ACTIVE_PLAYING == Bass.BASS_ChannelIsActive(AudioEngine.SlideChannel))
            {
                Bass.BASS_ChannelPause(AudioEngine.SlideChannel);
                Bass.BASS_ChannelPause(AudioEngine.WhistleSlideChannel);
            }
        }
    }

    protected override void UpdateVisibility(HitObject O)
    {
        SliderObject Ox = O as SliderObject;
        if (Ox != null && (Clock<int>.Read(AudioEngine.CurrentTime) >= Ox.StartTime && Clock<int>.Read(AudioEngine.CurrentTime) <= Ox.EndTime))
        {
            Ox.FadeInSlider();
            sliderActive = true;
        }

        // A BeatLength under 300 ms means more than 200 beats per minute.
        if (AudioEngine.PlaybackStatus == 0 && AudioEngine.BeatLength < (float)300)
        {
            if ((O.StartTime <= Clock<int>.Read(AudioEngine.CurrentTime) && O.StartTime >= Clock<int>.Read(AudioEngine.ClickWindowStart) && (O.Type & HitObjectType.Spinner) == 0) ||
                    (O.EndTime <= Clock<int>.Read(AudioEngine.CurrentTime) && O.EndTime >= Clock<int>.Read(AudioEngine.ClickWindowStart)))
            {

                if (!O.RepeatHitsApplied)
                {
                    O.ApplyRepeatHits();
                    O.RepeatHitsApplied = true;
                }
            }
            else if (O.RepeatHitsApplied && Math.Abs(O.StartTime - Clock<int>.Read(AudioEngine.CurrentTime)) > (float)AudioEngine.BeatLength * 4)
            {
                O.RepeatHitsApplied = false;
            }
        }
        base.UpdateVisibility(O);
    }

    internal override void AddObject(HitObject hitObject)
    {
        HitObject a = hitObject;

        // This finds the first object that starts no later, ends no earlier and has the same X; it
        // is removed before the new object is inserted.
        HitObject e = HitObjects.Find(delegate (HitObject O)
        {
            return O.StartTime <= a.StartTime && O.EndTime >= a.EndTime &&
                   O.Position.X == a.Position.X;
        });

        if (e != null)
        {
            RemoveHitObject(e, false);
        }

        InsertHitObject(a, false);
    }

    internal override void RemoveDuplicate(HitObject hitObject)
    {
        HitObject a = hitObject;

        HitObject e = HitObjects.Find(delegate (HitObject O)
        {
            // Unlike in AddObject, the object itself is excluded, so only another covering object
            // is removed.
            return O != a && O.StartTime <= a.StartTime && O.EndTime >= a.EndTime &&
                   O.Position.X == a.Position.X;
        });

        if (e != null)
        {
            RemoveHitObject(e, false);
        }
    }
}
