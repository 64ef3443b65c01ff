namespace osu.GameModes.Edit.AiMod.Reports
{
    /// <summary>
    /// A limit of a difficulty level that the map goes beyond. It is a warning: the map may be
    /// meant for a harder level.
    /// </summary>
    internal class AiReportDifficulty : AiReport
    {
        internal BeatmapDifficulty Difficulty;

        internal AiReportDifficulty(BeatmapDifficulty difficulty, string information)
            : base(-1, Severity.Warning, information, -1, null)
        {
            Difficulty = difficulty;
        }
    }
}
