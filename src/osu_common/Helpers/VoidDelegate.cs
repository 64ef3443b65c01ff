namespace osu_common.Helpers
{
    /// <summary>
    /// A callback without arguments or result.
    /// </summary>
    internal delegate void VoidDelegate();
}
