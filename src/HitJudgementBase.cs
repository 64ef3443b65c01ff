using System;

internal abstract class HitJudgementBase :
    HitObject
{
    internal HitResult JudgedResult;

    internal abstract void OnJudged(bool wasHit);

    internal override HitResult Judge()
    {
        isHitFinished = true;
        var audioTime = AudioEngine.WqadbJmpFKLczMjf2FI1Vuk;
        var time =
            Clock<int>.Y4kzQbENN8A6GTzDqJ2e_Cwnl32URHXFZPvcV_z2flBY(
                audioTime);
        var offset = Math.Abs(time - StartTime);
        if (offset < BeatmapData.Utn1BkKE9IXCTTmfA34MpRlJjHOnz5SMGVQ5gLNb2VQO)
            JudgedResult = HitResult.Hit300;
        else if (offset < BeatmapData.cuh)
            JudgedResult = HitResult.Hit100;
        else if (offset < BeatmapData.vJcYiac4bJWEXX_R8UnIpjo)
            JudgedResult = HitResult.Hit50;
        else
            JudgedResult = HitResult.Miss;
        if (JudgedResult > HitResult.Miss)
            ScheduleHitSound();
        OnJudged(JudgedResult > HitResult.Miss);
        return JudgedResult;
    }
}
