using Microsoft.Xna.Framework;
using osu.GameplayElements.HitObjects;

/// <summary>
/// The circle at a slider's start. Its judgement belongs to the slider, so it does not count
/// toward the score on its own.
/// </summary>
internal class HeadCircle : HitCircle
{
    internal HeadCircle(Vector2 position, int startTime, bool newCombo, HitObjectSoundType soundType, int comboOffset)
        : base(position, startTime, newCombo, soundType, comboOffset)
    {
    }

    internal override bool CountsTowardScore
    {
        get { return false; }
    }
}
