/*
 * Catch-mode score: each constructor hands its input to a base Score constructor and then sets
 * PlayMode to catch, and the overrides count hits, derive accuracy from them and map accuracy plus
 * mods to a rank.
 */
using osu_common;
using osu_common.Bancho.Objects;

/// <summary>
/// Score for the catch mode.
/// </summary>
internal class CatchScore : Score
{
    internal override bool IsValid { get { return false; } }

    internal CatchScore()
    {
        PlayMode = PlayModes.CatchTheBeat;
    }

    internal CatchScore(bScoreFrame replayScore, string beatmapHash) : base(replayScore, beatmapHash)
    {
        PlayMode = PlayModes.CatchTheBeat;
    }

    internal CatchScore(string replayObj, string beatmapHash) : base(replayObj, beatmapHash, 0, (ushort)0)
    {
        PlayMode = PlayModes.CatchTheBeat;
    }

    internal CatchScore(string replayObj, BeatmapEntry beatmap)
        : base(replayObj, beatmap)
    {
        PlayMode = PlayModes.CatchTheBeat;
    }

    /// <summary>
    /// Katu counts add to the total but not to the non-miss hits, so they lower accuracy just as
    /// misses do.
    /// </summary>
    internal override int TotalHits => Count50 + Count100 + Count300 + CountMiss + CountKatu;

    internal override int TotalNonMissHits => Count50 + Count100 + Count300;

    /// <summary>
    /// With no hits recorded accuracy is 1; otherwise, for example, 90 300s, 5 misses and 5 katu
    /// give 90/100 = 0.9.
    /// </summary>
    internal override float Accuracy => TotalHits == 0 ? 1f : (float)TotalNonMissHits / (float)TotalHits;

    internal override Rankings Rank
    {
        get
        {
            float acc = Accuracy;
            // A failed play ranks F before accuracy is checked, even at full accuracy.
            if (!Passed)
                return Rankings.F;

            if (acc == 1f)
                return ModFlags.ContainsFlag(EnabledMods, Mods.Hidden) || ModFlags.ContainsFlag(EnabledMods, Mods.Flashlight) ? Rankings.XH : Rankings.X;

            if (acc > 0.98f)
                return ModFlags.ContainsFlag(EnabledMods, Mods.Hidden) || ModFlags.ContainsFlag(EnabledMods, Mods.Flashlight) ? Rankings.SH : Rankings.S;

            // Each bound is strict, so exactly 0.9 falls through to C rather than B.
            if (acc > 0.94) return Rankings.A;
            if (acc > 0.9) return Rankings.B;
            if (acc > 0.85f) return Rankings.C;
            return Rankings.D;
        }
    }
}
