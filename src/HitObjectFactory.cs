/*
 * Sets out the abstract factory for building circle, slider and hold objects from parsed beatmap
 * fields. Each factory keeps the BeatmapData passed to its constructor so that its subclasses can
 * read it. PlaceholderHitObject is a bare HitObject that only marks a single point in time.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;

internal abstract class HitObjectFactory
{
    protected readonly BeatmapData Windows;

    internal abstract HitJudgementBase CreateHitCircle(
        Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboNumber,
        SampleSet sampleSet, SampleSet additionSet);

    internal abstract SliderObjectBase CreateSlider(
        Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveTypes curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> edgeSounds,
        int comboNumber, SampleSet sampleSet, SampleSet additionSet, List<SampleSet> edgeSets, List<SampleSet> edgeAdditions);

    internal abstract HoldObjectBase CreateHold(int startTime, int endTime,
        HitObjectSoundType soundType, SampleSet soundSampleSet,
        SampleSet additionSampleSet);

    internal HitObjectFactory(BeatmapData owner)
    {
        Windows = owner;
    }
}

internal class PlaceholderHitObject : HitObject
{
    /// <summary>
    /// Start and end are the same value, so the object lasts zero time at startTime.
    /// </summary>
    internal PlaceholderHitObject(int startTime)
    {
        StartTime = startTime;
        EndTime = startTime;
    }
}
