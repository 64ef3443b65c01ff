/*
 * Grades a hit by how far the audio-clock time is from StartTime, stores the grade, plays the hit
 * sound on any non-miss and reports hit or miss to the subclass through OnJudged.
 */
using System;

internal abstract class HitJudgementBase :
    HitObject
{
    internal HitResult JudgedResult;

    internal abstract void OnJudged(bool wasHit);

    internal override HitResult Judge()
    {
        isHitFinished = true;
        var audioTime = AudioEngine.CurrentTime;
        var time =
            Clock<int>.Read(
                audioTime);
        var offset = Math.Abs(time - StartTime);
        // Windows are tested tightest first with strict less-than, so an offset exactly equal to
        // HitWindow300 falls through to the 100 check.
        if (offset < BeatmapData.HitWindow300)
            JudgedResult = HitResult.Hit300;
        else if (offset < BeatmapData.HitWindow100)
            JudgedResult = HitResult.Hit100;
        else if (offset < BeatmapData.HitWindow50)
            JudgedResult = HitResult.Hit50;
        else
            JudgedResult = HitResult.Miss;
        if (JudgedResult > HitResult.Miss)
            PlayHitSound();
        OnJudged(JudgedResult > HitResult.Miss);
        return JudgedResult;
    }
}
