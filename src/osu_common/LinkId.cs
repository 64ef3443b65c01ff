namespace osu_common
{
    /// <summary>
    /// Kind of web link that a chat message or notification points at. Callers also pass 4 for a
    /// link given as a whole address.
    /// </summary>
    internal enum LinkId
    {
        Set = 0,
        Beatmap = 1,
        Topic = 2,
        Post = 3
    }
}
