using System;
using osu.Audio;
using osu_common.Bancho;
using osu_common.Helpers;

/// <summary>
/// A point of a beatmap's timing: from its offset on, the beat length and the sound settings.
/// A timing change (uninherited point) sets the beat length in milliseconds; an inherited point
/// keeps the beat of the timing change before it and holds a negative beat length instead, -100
/// divided by its slider velocity multiplier (-50 doubles the velocity).
/// </summary>
internal class TimingPoint : bSerializable, IComparable<TimingPoint>
{
    internal double Offset;
    internal double BeatLength;
    internal TimeSignature TimeSignature = TimeSignature.SimpleQuadruple;
    internal SampleSet SampleSet = SampleSet.Normal;
    internal SkinChoice CustomSamples;
    internal int Volume = 100;
    internal bool TimingChange = true;
    internal TimingEffects EffectFlags;

    private TimingPoint()
    {
    }

    internal TimingPoint(double offset, double beatLength)
    {
        Offset = offset;
        BeatLength = beatLength;
    }

    internal TimingPoint(double offset, double beatLength, TimeSignature timeSignature, SampleSet sampleSet,
        SkinChoice customSamples, int volume, bool timingChange, TimingEffects effectFlags)
    {
        Offset = offset;
        BeatLength = beatLength;
        TimeSignature = timeSignature;
        SampleSet = sampleSet;
        CustomSamples = customSamples;
        Volume = volume;
        TimingChange = timingChange;
        EffectFlags = effectFlags;
    }

    internal bool KiaiMode
    {
        get { return (EffectFlags & TimingEffects.Kiai) > 0; }
        set
        {
            if (value)
                EffectFlags |= TimingEffects.Kiai;
            else
                EffectFlags &= ~TimingEffects.Kiai;
        }
    }

    /// <summary>
    /// Beats per minute; negative for an inherited point, whose beat length is negative.
    /// </summary>
    internal double Bpm
    {
        get { return BeatLength == 0 ? 0 : 60000 / BeatLength; }
    }

    /// <summary>
    /// The slider velocity multiplier of an inherited point (-100 / BeatLength); 1 otherwise.
    /// </summary>
    internal float VelocityMultiplier
    {
        get { return BeatLength < 0 ? (float)(-100 / BeatLength) : 1f; }
    }

    internal TimingPoint Clone()
    {
        return (TimingPoint)MemberwiseClone();
    }

    /// <summary>
    /// By offset; at the same offset a timing change comes before an inherited point.
    /// </summary>
    public int CompareTo(TimingPoint other)
    {
        int byOffset = Offset.CompareTo(other.Offset);
        if (byOffset != 0)
            return byOffset;
        return other.TimingChange.CompareTo(TimingChange);
    }

    public void ReadFromStream(SerializationReader sr)
    {
        Offset = sr.ReadDouble();
        BeatLength = sr.ReadDouble();
        TimeSignature = (TimeSignature)sr.ReadInt32();
        SampleSet = (SampleSet)sr.ReadInt32();
        CustomSamples = (SkinChoice)sr.ReadInt32();
        Volume = sr.ReadInt32();
        TimingChange = sr.ReadBoolean();
        EffectFlags = (TimingEffects)sr.ReadInt32();
    }

    public void WriteToStream(SerializationWriter sw)
    {
        sw.Write(Offset);
        sw.Write(BeatLength);
        sw.Write((int)TimeSignature);
        sw.Write((int)SampleSet);
        sw.Write((int)CustomSamples);
        sw.Write(Volume);
        sw.Write(TimingChange);
        sw.Write((int)EffectFlags);
    }
}
