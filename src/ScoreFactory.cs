/*
 * Maps a play mode to the matching Score subclass; the three mode switches share one mapping
 * (catch, taiko, mania, otherwise osu), so a new mode has to be added to each, and they differ
 * only in the source passed on: raw strings, a live score frame or a beatmap entry.
 */
using osu_common;
using osu_common.Bancho.Objects;

/// <summary>
/// Creates the score type matching a play mode.
/// </summary>
internal static class ScoreFactory
{
    /// <summary>
    /// Returns the base Score, which carries no mode-specific counting or ranking, unlike every
    /// other helper here.
    /// </summary>
    internal static Score CreateEmpty()
    {
        return new Score();
    }

    /// <summary>
    /// Empty hash and score data go through the string-based constructors of the chosen subclass.
    /// </summary>
    internal static Score CreateForMode(PlayModes mode)
    {
        return CreateForModeFull(mode, "", "");
    }

    internal static Score CreateNamed(PlayModes mode, string beatmapHash)
    {
        return CreateForModeFull(mode, beatmapHash, "");
    }

    internal static Score CreateForModeFull(PlayModes mode, string beatmapHash, string scoreData)
    {
        switch (mode)
        {
            case PlayModes.CatchTheBeat:
                return new CatchScore(scoreData, beatmapHash);
            case PlayModes.Taiko:
                return new TaikoScore(scoreData, beatmapHash);
            case PlayModes.OsuMania:
                return new ManiaScore(scoreData, beatmapHash);
            // Any mode not listed above, including standard, falls back to OsuScore.
            default:
                return new OsuScore(scoreData, beatmapHash);
        }
    }

    public static Score CreateFromFrame(PlayModes mode, bScoreFrame frame, string beatmapHash)
    {
        switch (mode)
        {
            case PlayModes.CatchTheBeat:
                return new CatchScore(frame, beatmapHash);
            case PlayModes.Taiko:
                return new TaikoScore(frame, beatmapHash);
            case PlayModes.OsuMania:
                return new ManiaScore(frame, beatmapHash);
            default:
                return new OsuScore(frame, beatmapHash);
        }
    }

    public static Score CreateFromSource(PlayModes mode, string scoreData, BeatmapEntry beatmap)
    {
        switch (mode)
        {
            case PlayModes.CatchTheBeat:
                return new CatchScore(scoreData, beatmap);
            case PlayModes.Taiko:
                return new TaikoScore(scoreData, beatmap);
            case PlayModes.OsuMania:
                return new ManiaScore(scoreData, beatmap);
            default:
                return new OsuScore(scoreData, beatmap);
        }
    }
}
