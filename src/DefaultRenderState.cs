/*
 * Builds this mode's hit objects: each Create method constructs a circle, slider or spinner from
 * the values it is given, then sets the object's sample set and addition sample set.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;

/// <summary>
/// The standard mode's factory: circles, sliders and spinners as the beatmap file describes them.
/// </summary>
internal class DefaultRenderState : HitObjectFactory
{
    internal DefaultRenderState(BeatmapData owner)
        : base(owner)
    {
    }

    internal override HitJudgementBase CreateHitCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboNumber, SampleSet sampleSet, SampleSet additionSet)
    {
        HitCircle circle = new HitCircle(position, startTime, newCombo, soundType, comboNumber);
        circle.SampleSet = sampleSet;
        circle.SampleSetAdditions = additionSet;
        return circle;
    }

    internal override SliderObjectBase CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveTypes curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> edgeSounds, int comboNumber, SampleSet sampleSet, SampleSet additionSet, List<SampleSet> edgeSets, List<SampleSet> edgeAdditions)
    {
        SliderObject slider = new SliderObject(position, startTime, newCombo, soundType, curveType, repeatCount, length, points, edgeSounds, Windows, comboNumber);
        slider.SampleSet = sampleSet;
        slider.SampleSetAdditions = additionSet;
        // Each per-edge list is copied into a new list, so later changes to the caller's list do
        // not reach the slider. A null or empty list leaves the slider's own value as constructed.
        if (edgeSets != null && edgeSets.Count > 0)
            slider.NodeSampleSets = new List<SampleSet>(edgeSets);
        if (edgeAdditions != null && edgeAdditions.Count > 0)
            slider.SampleSetsTail = new List<SampleSet>(edgeAdditions);
        return slider;
    }

    internal override HoldObjectBase CreateHold(int startTime, int endTime, HitObjectSoundType soundType, SampleSet soundSampleSet, SampleSet additionSampleSet)
    {
        // In this mode a hold is a spinner running from startTime to endTime. It takes its sample
        // sets the same way the circle and slider do.
        Spinner spinner = new Spinner(startTime, endTime, soundType);
        spinner.SampleSet = soundSampleSet;
        spinner.SampleSetAdditions = additionSampleSet;
        return spinner;
    }
}
