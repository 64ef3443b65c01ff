/// <summary>
/// The difficulty class a beatmap is checked against, from the easiest up.
/// </summary>
internal enum BeatmapDifficulty
{
    Easy,
    Normal,
    Hard,
    Insane,

    /// <summary>
    /// Beyond Insane: no upper limits are checked.
    /// </summary>
    OsuPlayer
}
