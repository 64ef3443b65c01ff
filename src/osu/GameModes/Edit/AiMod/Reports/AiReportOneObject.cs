namespace osu.GameModes.Edit.AiMod.Reports
{
    /// <summary>
    /// A problem of one object, reported at its start.
    /// </summary>
    internal class AiReportOneObject : AiReport
    {
        internal AiReportOneObject(HitObject hitObject, BeenCorrectedDelegate beenCorrected, Severity severity, string information, int helpTopic)
            : base(hitObject.StartTime, severity, information, helpTopic, beenCorrected)
        {
            RelatedHitObjects.Add(hitObject);
        }
    }
}
