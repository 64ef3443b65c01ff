/// <summary>
/// Whether a beatmap's file was changed locally since the library read it.
/// </summary>
internal enum BeatmapEditState
{
    Unmodified,
    Modified
}
