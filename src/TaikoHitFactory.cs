/*
 * Builds the taiko hit objects for a beatmap by turning each circle, slider and hold request from
 * the base factory into a taiko object: circles become drum hits, sliders become drum rolls and
 * holds become spinners. Circles and rolls also read the kiai flag so their drums can flash.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

internal class TaikoHitFactory : HitObjectFactory
{
    public TaikoHitFactory(BeatmapData filereader) : base(filereader) { }

    internal override HitJudgementBase CreateHitCircle(Vector2 position, int startTime, bool newCombo, osu.GameplayElements.HitObjects.HitObjectSoundType type, int hitSound, osu.Audio.SampleSet sampleSet, osu.Audio.SampleSet addSampleSet)
    {
        // The timing point is read 5 ms past the start time, so the kiai flag comes from whichever
        // point is active just after the object begins. The hit-sound and sample-set arguments are
        // not passed on.
        bool hasFlashingDrums = AudioEngine.TimingPointAt(startTime + 5d).KiaiMode;
        return new TaikoLargeHit(position, startTime, newCombo, type, hasFlashingDrums);
    }

    internal override SliderObjectBase CreateSlider(Vector2 position, int startTime, bool newCombo, osu.GameplayElements.HitObjects.HitObjectSoundType type, osu.GameplayElements.HitObjects.Osu.CurveTypes curve, int repeats, double length, System.Collections.Generic.List<Vector2> points, System.Collections.Generic.List<osu.GameplayElements.HitObjects.HitObjectSoundType> edgeSounds, int customIndex, osu.Audio.SampleSet sampleSet, osu.Audio.SampleSet addSampleSet, System.Collections.Generic.List<osu.Audio.SampleSet> hitSampleSetList, System.Collections.Generic.List<osu.Audio.SampleSet> addSampleSetList)
    {
        bool hasFlashingDrums = AudioEngine.TimingPointAt(startTime + 5d).KiaiMode;
        return new DrumRollObject(position, startTime, newCombo, type, curve, repeats, length, points, edgeSounds, Windows, hasFlashingDrums);
    }

    internal override HoldObjectBase CreateHold(int startTime, int endTime, osu.GameplayElements.HitObjects.HitObjectSoundType type, osu.Audio.SampleSet sampleSet, osu.Audio.SampleSet addSampleSet)
    {
        // Only the times and sound type reach the spinner, and both sample sets are dropped.
        return new SpinnerHitObject(startTime, endTime, type);
    }
}
