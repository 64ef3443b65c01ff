/*
 * Builds a beatmap's hit objects for the automatic judge by overriding three creation methods of
 * the base factory. Circles and holds are built here from their arguments, while slider building
 * is passed to a standard factory made for the same beatmap, and its result is wrapped before it
 * is returned.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;

/// <summary>
/// The factory of the automatic judge: circles become single items, sliders and spinners come
/// with the items they are played as.
/// </summary>
internal class AutoplayHitFactory : HitObjectFactory
{
    /// <summary>
    /// Built once per factory for the same beatmap, so every slider reuses its curve and timing
    /// setup.
    /// </summary>
    private readonly DefaultRenderState standard;

    internal AutoplayHitFactory(BeatmapData owner)
        : base(owner)
    {
        standard = new DefaultRenderState(owner);
    }

    internal override HitJudgementBase CreateHitCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboNumber, SampleSet sampleSet, SampleSet additionSet)
    {
        HitItem item = new HitItem(null, position, startTime, soundType);
        item.NewCombo = newCombo;
        item.ComboOffset = comboNumber;
        item.SampleSet = sampleSet;
        item.SampleSetAdditions = additionSet;
        return item;
    }

    internal override SliderObjectBase CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveTypes curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> edgeSounds, int comboNumber, SampleSet sampleSet, SampleSet additionSet, List<SampleSet> edgeSets, List<SampleSet> edgeAdditions)
    {
        // The cast expects the standard factory to return a SliderObject; any other type throws
        // InvalidCastException before wrapping.
        SliderObject slider = (SliderObject)standard.CreateSlider(position, startTime, newCombo, soundType, curveType, repeatCount, length, points, edgeSounds, comboNumber, sampleSet, additionSet, edgeSets, edgeAdditions);
        return new HitObjectContainer(slider);
    }

    internal override HoldObjectBase CreateHold(int startTime, int endTime, HitObjectSoundType soundType, SampleSet soundSampleSet, SampleSet additionSampleSet)
    {
        // The constructor takes only times and sound type, so both sample sets are set afterwards.
        HitItemContainer hold = new HitItemContainer(startTime, endTime, soundType);
        hold.SampleSet = soundSampleSet;
        hold.SampleSetAdditions = additionSampleSet;
        return hold;
    }
}
