namespace osu.GameModes.Edit.AiMod.Reports
{
    /// <summary>
    /// A problem between two objects, reported at the first one's start.
    /// </summary>
    internal class AiReportTwoObjects : AiReport
    {
        internal AiReportTwoObjects(HitObject first, HitObject second, BeenCorrectedDelegate beenCorrected, Severity severity, string information, int helpTopic)
            : base(first.StartTime, severity, information, helpTopic, beenCorrected)
        {
            RelatedHitObjects.Add(first);
            RelatedHitObjects.Add(second);
        }
    }
}
