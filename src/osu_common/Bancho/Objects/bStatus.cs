namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// What a user is doing. Idle is the default when nothing else applies.
    /// </summary>
    internal enum bStatus : byte
    {
        Idle = 0,
        Afk = 1,
        Playing = 2,
        Paused = 3,
        Editing = 4,
        Modding = 5,
        Testing = 6,
        Submitting = 7,
        Watching = 8,
        Lobby = 9,
        Multiplayer = 10,
        Multiplaying = 11
    }
}
