/*
 * Holds empty slider and hold-object bases plus the HitSoundInfo value handed to the audio engine.
 * A hold object is centred on the playfield and typed as a spinner. When it plays its hit sound,
 * it takes the timing point at EndTime's sample set if none is set on the object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Audio;
using osu.GameplayElements.HitObjects;

internal abstract class SliderObjectBase : HitObject
{
}

internal abstract class HoldObjectBase : HitObject
{
    protected HoldObjectBase(int startTime, int endTime,
        HitObjectSoundType soundType)
    {
        Position = new Vector2(GameHost.PlayfieldWidth/2,
            GameHost.PlayfieldHeight/2);
        StartTime = startTime;
        EndTime = endTime;
        Type = HitObjectType.Spinner;
        // Beatmaps of format version 8 or lower also give every hold object the NewCombo flag.
        if (BeatmapLibrary.SelectedBeatmapEntry.FormatVersion <= 8)
            Type |= HitObjectType.NewCombo;
        SoundType = soundType;
        Colour = Color.Gray;
    }

    internal override void PlayHitSound()
    {
        BeatmapData.RecordHitSound(SoundType);
        var timingPoint = AudioEngine.TimingPointAt(EndTime);
        var soundType = SoundType;
        // A sound type of None still plays the normal sample, and layered-hitsound skins add the
        // normal sample under any additions.
        if (soundType == HitObjectSoundType.None ||
            SkinManager.Current.LayeredHitSounds)
            soundType |= HitObjectSoundType.Normal;
        // SampleSet.None on the object means the timing point's set is used; the additions set is
        // passed only when that resolved set is not None.
        var sampleSet = SampleSet == SampleSet.None ? timingPoint.SampleSet : SampleSet;
        AudioEngine.PlayHitSound(
            new HitSoundInfo(soundType, sampleSet, timingPoint.CustomSamples,
                timingPoint.Volume, sampleSet == SampleSet.None ? sampleSet : SampleSetAdditions),
            StereoPan, true);
    }
}

internal struct HitSoundInfo
{
    public HitObjectSoundType SoundType;
    public SampleSet NormalSampleSet;
    public SampleSet AdditionSampleSet;
    public SkinChoice Volume;
    public int SampleIndex;

    /// <summary>
    /// This overload leaves AdditionSampleSet at None.
    /// </summary>
    public HitSoundInfo(HitObjectSoundType soundType, SampleSet sampleSet, SkinChoice volume, int sampleIndex)
    {
        SoundType = soundType;
        NormalSampleSet = sampleSet;
        AdditionSampleSet = SampleSet.None;
        Volume = volume;
        SampleIndex = sampleIndex;
    }
    public HitSoundInfo(HitObjectSoundType soundType, SampleSet sampleSet, SkinChoice volume,
        int sampleIndex, SampleSet additionSet)
    {
        SoundType = soundType;
        NormalSampleSet = sampleSet;
        AdditionSampleSet = additionSet;
        Volume = volume;
        SampleIndex = sampleIndex;
    }
}
