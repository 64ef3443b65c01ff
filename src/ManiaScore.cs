/// <summary>
/// Scores a mania play: each constructor fixes the play mode to mania, Accuracy weights six
/// judgement counts, and Rank turns that accuracy into a letter once the play has passed.
/// </summary>
internal class ManiaScore : Score
{
    internal override bool IsValid
    {
        get
        {
            // Every mania score reports itself invalid, whatever its counts.
            return false;
        }
    }

    internal ManiaScore()
    {
        PlayMode = osu_common.PlayModes.OsuMania;
    }

    internal ManiaScore(osu_common.Bancho.Objects.bScoreFrame a, string b) : base(a, b)
    {
        PlayMode = osu_common.PlayModes.OsuMania;
    }

    internal ManiaScore(string a, string b) : base(a, b, 0, 0)
    {
        PlayMode = osu_common.PlayModes.OsuMania;
    }

    internal ManiaScore(string a, BeatmapEntry b) : base(a, b)
    {
        PlayMode = osu_common.PlayModes.OsuMania;
    }

    internal override float Accuracy
    {
        get
        {
            // With no judgements recorded, accuracy is full, so an empty passed score ranks X.
            if (TotalHits == 0)
            {
                return 1f;
            }
            // Katu hits weigh 200 and geki hits 300, while misses add only to the divisor; for
            // example, one 300 and one 100 give 400 / 600 ≈ 0.667.
            return (float) (Count50 * 50 + Count100 * 100 + CountKatu * 200 + (Count300 + CountGeki) * 300) / (float) (TotalHits * 300);
        }
    }

    internal override int TotalHits
    {
        get
        {
            return Count50 + Count100 + Count300 + CountMiss + CountGeki + CountKatu;
        }
    }

    internal override int TotalNonMissHits
    {
        get
        {
            return Count50 + Count100 + Count300 + CountGeki + CountKatu;
        }
    }

    internal override osu_common.Rankings Rank
    {
        get
        {
            float a = Accuracy;
            // A failed play is F whatever its accuracy; otherwise the thresholds are strict, so
            // 0.96 gives S and 0.7 or less gives D.
            if (!Passed)
            {
                return osu_common.Rankings.F;
            }
            if (a > 0.98)
            {
                return osu_common.Rankings.X;
            }
            if (a > 0.95)
            {
                return osu_common.Rankings.S;
            }
            if (a > 0.9)
            {
                return osu_common.Rankings.A;
            }
            if (a > 0.8)
            {
                return osu_common.Rankings.B;
            }
            if (a > 0.7)
            {
                return osu_common.Rankings.C;
            }
            return osu_common.Rankings.D;
        }
    }
}
