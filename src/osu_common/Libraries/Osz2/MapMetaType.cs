namespace osu_common.Libraries.Osz2
{
    /// <summary>
    /// Keys of a package's metadata; the values are stored in the package as Int16.
    /// VideoDataLength is set on packages whose full version has a video.
    /// </summary>
    internal enum MapMetaType : short
    {
        Title = 0,
        Artist = 1,
        Creator = 2,
        Source = 3,
        Tags = 4,
        TitleUnicode = 5,
        ArtistUnicode = 6,
        BeatmapSetID = 7,
        VideoDataLength = 8
    }
}
