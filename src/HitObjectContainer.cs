using System.Collections.Generic;

/// <summary>
/// A slider as the automatic judge plays it: the real slider and the moments it is made of, its
/// head and each tick, repeat and end, as separate items.
/// </summary>
internal class HitObjectContainer : SliderObjectBase
{
    internal readonly SliderObject Slider;

    internal readonly List<HitObject> NestedObjects = new List<HitObject>();

    internal HitObjectContainer(SliderObject slider)
    {
        Slider = slider;
        Position = slider.Position;
        StartTime = slider.StartTime;
        EndTime = slider.EndTime;
        Type = slider.Type;
        SoundType = slider.SoundType;
        SampleSet = slider.SampleSet;
        SampleSetAdditions = slider.SampleSetAdditions;
        ComboOffset = slider.ComboOffset;

        NestedObjects.Add(new HitItem(slider, slider.Position, slider.StartTime, slider.SoundType));
        foreach (int time in slider.TickTimes)
            NestedObjects.Add(new HitItem(slider, slider.GetPositionAtTime(time), time, slider.SoundType));
    }

    public override Microsoft.Xna.Framework.Vector2 EndPosition
    {
        get { return Slider.EndPosition; }
    }
}
