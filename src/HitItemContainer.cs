using System.Collections.Generic;
using osu.GameplayElements.HitObjects;

/// <summary>
/// A spinner as the automatic judge plays it: it is judged once, at its end, in the middle of the
/// field.
/// </summary>
internal class HitItemContainer : HoldObjectBase
{
    internal readonly List<HitItem> Items = new List<HitItem>();

    internal HitItemContainer(int startTime, int endTime, HitObjectSoundType soundType)
        : base(startTime, endTime, soundType)
    {
        Items.Add(new HitItem(this, Position, endTime, soundType));
    }
}
