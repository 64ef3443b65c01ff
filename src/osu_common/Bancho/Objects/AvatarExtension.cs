namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// Image format of a user's avatar, or None when the user has none.
    /// </summary>
    internal enum AvatarExtension : byte
    {
        None = 0,
        Png = 1,
        Jpg = 2
    }
}
