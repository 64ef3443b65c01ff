using Microsoft.Xna.Framework;
using osu.GameplayElements.HitObjects;

/// <summary>
/// One moment to hit, taken out of a longer object (a slider's head, ticks and end, a spinner's
/// end) so that it is judged on its own like a circle.
/// </summary>
internal class HitItem : HitJudgementBase
{
    /// <summary>
    /// The object this moment was taken from.
    /// </summary>
    internal readonly HitObject Parent;

    internal HitItem(HitObject parent, Vector2 position, int time, HitObjectSoundType soundType)
    {
        Parent = parent;
        Position = position;
        StartTime = time;
        EndTime = time;
        Type = HitObjectType.Normal;
        SoundType = soundType;
        SampleSet = parent != null ? parent.SampleSet : SampleSet;
        SampleSetAdditions = parent != null ? parent.SampleSetAdditions : SampleSetAdditions;
    }

    internal override void OnJudged(bool wasHit)
    {
        isHitFinished = true;
    }
}
