/*
 * A difficulty-limit warning about two objects, reported at the first one's start and listing both
 * in that order.
 */
namespace osu.GameModes.Edit.AiMod.Reports
{
    internal class AiReportDifficultyTwoObjects : AiReportDifficulty
    {
        internal AiReportDifficultyTwoObjects(BeatmapDifficulty difficulty, string information, HitObject first, HitObject second)
            : base(difficulty, information)
        {
            Time = first.StartTime;
            RelatedHitObjects.Add(first);
            RelatedHitObjects.Add(second);
        }
    }
}
