namespace osu_common
{
    /// <summary>
    /// The four game modes; the values are what beatmap files, score files and the server store.
    /// </summary>
    internal enum PlayModes
    {
        Osu = 0,
        Taiko = 1,
        CatchTheBeat = 2,
        OsuMania = 3
    }
}
