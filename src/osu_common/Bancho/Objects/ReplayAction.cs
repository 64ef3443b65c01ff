namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// The event that a bundle of spectator frames carries besides its frames.
    /// </summary>
    internal enum ReplayAction : byte
    {
        Standard = 0,
        NewSong = 1,
        Skip = 2,
        Completion = 3,
        Fail = 4,
        Pause = 5,
        Unpause = 6,
        SongSelect = 7
    }
}
