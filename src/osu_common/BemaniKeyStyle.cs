namespace osu_common
{
    /// <summary>
    /// Layout of the keys for the key-count modes.
    /// </summary>
    internal enum BemaniKeyStyle
    {
        Default = 0,
        Left = 1,
        Right = 2
    }
}
