using System.Collections.Generic;

/// <summary>
/// Orders sprites by draw depth, lowest first, so deeper sprites are drawn under shallower ones.
/// </summary>
internal class SpriteDepthComparer : IComparer<AnimatedSprite2>
{
    public int Compare(AnimatedSprite2 x, AnimatedSprite2 y)
    {
        return x.DrawDepth.CompareTo(y.DrawDepth);
    }
}
