using osu_common.Bancho.Objects;

/// <summary>
/// A score of the standard mode, whose totals and accuracy are Score's own.
/// </summary>
internal class OsuScore : Score
{
    internal OsuScore(bScoreFrame frame, string beatmapHash)
        : base(frame, beatmapHash)
    {
        PlayMode = osu_common.PlayModes.Osu;
    }

    internal OsuScore(string beatmapHash, string playerName)
        : base(beatmapHash, playerName, 0, 0)
    {
        PlayMode = osu_common.PlayModes.Osu;
    }

    internal OsuScore(string scoreData, BeatmapEntry beatmap)
        : base(scoreData, beatmap)
    {
        PlayMode = osu_common.PlayModes.Osu;
    }
}
