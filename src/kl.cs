using System.Collections.Generic;
using Microsoft.Xna.Framework;
using osu.GameplayElements.HitObjects;

/// <summary>
/// A circle of the beatmap turned into key-mode notes: one note in the column under its
/// position (the key-mode playfield takes the notes, not this object).
/// </summary>
internal class kl : HitJudgementBase
{
    /// <summary>
    /// The notes the circle became.
    /// </summary>
    internal List<ManiaHitObject> Notes = new List<ManiaHitObject>();

    internal kl(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType)
    {
        Position = position;
        StartTime = startTime;
        EndTime = startTime;
        SoundType = soundType;
        Type = HitObjectType.Circle;
        NewCombo = newCombo;
        Notes.Add(new ManiaHitObject(ColumnLayout.GetColumnFromPosition(position, false), startTime, soundType));
    }

    internal override void OnJudged(bool wasHit)
    {
    }
}
