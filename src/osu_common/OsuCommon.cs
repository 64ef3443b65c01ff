namespace osu_common
{
    /// <summary>
    /// Values shared by every part of the client.
    /// </summary>
    internal static class OsuCommon
    {
        /// <summary>
        /// Names the single-instance lock and the channel a second copy forwards its arguments to.
        /// </summary>
        internal const string ClientGuid = "b3f9c5e2-6d1a-4c8e-9a47-2f0e8d3b51a6";
    }
}
