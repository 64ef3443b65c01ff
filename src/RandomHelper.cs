using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.Audio;
using osu.GameplayElements.HitObjects;
using osu.GameplayElements.HitObjects.Osu;

/// <summary>
/// The key mode's factory: turns the beatmap's circles, sliders and spinners into notes, with
/// the random choices of the patterns drawn from one generator seeded by the beatmap, so a
/// beatmap always gives the same notes.
/// </summary>
internal class RandomHelper : HitObjectFactory
{
    /// <summary>
    /// The generator the patterns draw from.
    /// </summary>
    internal static Random dil = new Random(0);

    /// <summary>
    /// The columns the previous pattern used.
    /// </summary>
    private bool[] lastColumns;

    internal RandomHelper(BeatmapData owner)
        : base(owner)
    {
        BeatmapEntry entry = BeatmapLibrary.SelectedBeatmapEntry;
        int seed = entry != null ? (entry.HpDrainRate + entry.CircleSize) * 20 + (int)(entry.OverallDifficulty * 41.2) + entry.ApproachRate : 0;
        dil = new Random(seed);
        lastColumns = new bool[Math.Max(1, ColumnLayout.ColumnCount)];
    }

    /// <summary>
    /// Draws a count from 1 to 5: 1 below the first threshold, 2 below the second, and so on
    /// (the thresholds rise, the last ones are usually 1).
    /// </summary>
    internal static int dip(float first, float second, float third, float fourth, float fifth)
    {
        double value = dil.NextDouble();
        if (value < first)
            return 1;
        if (value < second)
            return 2;
        if (value < third)
            return 3;
        if (value < fourth)
            return 4;
        return 5;
    }

    internal override HitJudgementBase CreateHitCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboNumber, SampleSet sampleSet, SampleSet additionSet)
    {
        kl circle = new kl(position, startTime, newCombo, soundType);
        foreach (ManiaHitObject note in circle.Notes)
        {
            note.SampleSet = sampleSet;
            note.SampleSetAdditions = additionSet;
        }
        RememberColumns(circle.Notes);
        return circle;
    }

    internal override SliderObjectBase CreateSlider(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, CurveTypes curveType, int repeatCount, double length, List<Vector2> points, List<HitObjectSoundType> edgeSounds, int comboNumber, SampleSet sampleSet, SampleSet additionSet, List<SampleSet> edgeSets, List<SampleSet> edgeAdditions)
    {
        BezierSliderPattern pattern = new BezierSliderPattern(position, startTime, soundType, repeatCount, length, points, edgeSounds, Windows, HitObjectFlags.None, lastColumns);
        foreach (ManiaHitObject note in pattern.GeneratedObjects)
        {
            note.SampleSet = sampleSet;
            note.SampleSetAdditions = additionSet;
        }
        RememberColumns(pattern.GeneratedObjects);
        return pattern;
    }

    internal override HoldObjectBase CreateHold(int startTime, int endTime, HitObjectSoundType soundType, SampleSet soundSampleSet, SampleSet additionSampleSet)
    {
        ScatterPatternObject pattern = new ScatterPatternObject(startTime, endTime, soundType);
        foreach (ManiaHitObject note in pattern.ScatterObjects)
        {
            note.SampleSet = soundSampleSet;
            note.SampleSetAdditions = additionSampleSet;
        }
        RememberColumns(pattern.ScatterObjects);
        return pattern;
    }

    private void RememberColumns(List<ManiaHitObject> notes)
    {
        if (lastColumns.Length != Math.Max(1, ColumnLayout.ColumnCount))
            lastColumns = new bool[Math.Max(1, ColumnLayout.ColumnCount)];
        Array.Clear(lastColumns, 0, lastColumns.Length);
        foreach (ManiaHitObject note in notes)
        {
            if (note.Column >= 0 && note.Column < lastColumns.Length)
                lastColumns[note.Column] = true;
        }
    }
}
