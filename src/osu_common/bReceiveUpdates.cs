namespace osu_common
{
    /// <summary>
    /// Whose presence and stats updates the client asks the server to send; sent as an int.
    /// </summary>
    internal enum bReceiveUpdates
    {
        None = 0,
        All = 1,
        Friends = 2
    }
}
