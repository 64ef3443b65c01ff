using Microsoft.Xna.Framework;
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
    /// Whether the last stroke that counted struck the centre.
    /// </summary>
    private bool lastStrokeCentre;

    /// <summary>
    /// It takes the drum's strokes while it lasts.
    /// </summary>
    internal override bool IsHitInputValid(Vector2 cursor, bool keyDown, float tolerance)
    {
        int time = Clock<int>.Read(AudioEngine.CurrentTime);
        return time >= StartTime && time <= EndTime;
    }

    /// <summary>
    /// A stroke counts as a turn when it strikes the other part of the drum than the last one
    /// (the centre after the rim, the rim after the centre); the turn that reaches the required
    /// count completes it. Its grade at the end is the spinner's, by the turns it got.
    /// </summary>
    internal override HitResult CheckTap(Vector2 mousePosition)
    {
        bool centre = InputState.LeftCentrePressed || InputState.RightCentrePressed;
        if (rotationCount > 0 && centre == lastStrokeCentre)
            return HitResult.Ignore;
        lastStrokeCentre = centre;
        rotationCount++;
        return rotationCount == requiredSpins ? HitResult.TaikoDenDenComplete : HitResult.TaikoDenDenHit;
    }

    /// <summary>
    /// The spinning disc, which the playfield slides in.
    /// </summary>
    internal AnimatedSprite2 SpinnerSprite
    {
        get { return spinnerDisc; }
    }
}
