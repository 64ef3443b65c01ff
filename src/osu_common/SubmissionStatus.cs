namespace osu_common
{
    /// <summary>
    /// Online state of a beatmap, stored as a byte in the beatmap cache. Values strictly between
    /// Unknown and EditableCutoff are the states in which the map may still be edited.
    /// </summary>
    internal enum SubmissionStatus
    {
        Unknown = 0,
        NotSubmitted = 1,
        Pending = 2,
        EditableCutoff = 3,
        Ranked = 4,
        Approved = 5
    }
}
