/*
 * A difficulty-limit warning about one object, placed at that object's start and naming it as the
 * related object.
 */
namespace osu.GameModes.Edit.AiMod.Reports
{
    internal class AiReportDifficultyOneObject : AiReportDifficulty
    {
        internal AiReportDifficultyOneObject(BeatmapDifficulty difficulty, string information, HitObject hitObject)
            : base(difficulty, information)
        {
            Time = hitObject.StartTime;
            RelatedHitObjects.Add(hitObject);
        }
    }
}
