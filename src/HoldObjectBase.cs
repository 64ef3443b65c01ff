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
        Position = new Vector2(GameHost.ZU1g00_eUoGtgByNAzwSpnDZdRDmW_YHt1BrMfdtIyb3/2,
            GameHost.zw/2);
        StartTime = startTime;
        EndTime = endTime;
        Type = HitObjectType.Spinner;
        if (BeatmapLibrary.SelectedBeatmapEntry.dna <= 8)
            Type |= HitObjectType.NewCombo;
        dck = soundType;
        Colour = Color.Gray;
    }

    internal override void ScheduleHitSound()
    {
        BeatmapData.ftjh8Hzi_lwXnlOkKYMVjsebUiKcmVMNP7zW6o1XaGAv(dck);
        var timingPoint = AudioEngine.hhz(EndTime);
        var soundType = dck;
        if (soundType == HitObjectSoundType.None ||
            SkinManager.XWkoLHfTjp6tRHXuOJzp4hc.DJV7Wvz3lDO5Y2_WDiE1y13Wvx6j8vVytzutca8YC1jX)
            soundType |= HitObjectSoundType.Normal;
        var sampleSet = dcl == SampleSet.None ? timingPoint.pDWkGL6Pv1zHgV_AARIEZGY : dcl;
        AudioEngine.FnlpWMICvN2j450BIyWVN1zNoqgLPeIfrmQl4TlNdGbu(
            new HitSoundInfo(soundType, sampleSet, timingPoint.aNjr0us61fzDEXXbYqNazHyLY6ddPkbHFPkh3edzfOfj,
                timingPoint._kgd4QcZnjd8hjSiBSJC2wQ, sampleSet == SampleSet.None ? sampleSet : TsgutDEGT6x4M4d0X9Jp9e_g3aidOpc0RJY6DTsjOMDk),
            rGnNg6dNEaeRa2QkrJoDAup9iWoT08VDWVbMXopPTOle, true);
    }
}

internal struct HitSoundInfo
{
    public HitObjectSoundType SoundType;
    public SampleSet NormalSampleSet;
    public SampleSet AdditionSampleSet;
    public SkinChoice Volume;
    public int SampleIndex;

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
