using osu.GameplayElements.HitObjects;

/// <summary>
/// A spinner of the drum mode: it scrolls in with the notes, so the playfield moves its disc.
/// </summary>
internal class SpinnerHitObject : Spinner
{
    internal SpinnerHitObject(int startTime, int endTime, HitObjectSoundType soundType)
        : base(startTime, endTime, soundType)
    {
    }

    /// <summary>
    /// The spinning disc, which the playfield slides in.
    /// </summary>
    internal AnimatedSprite2 SpinnerSprite
    {
        get { return spinnerDisc; }
    }
}
