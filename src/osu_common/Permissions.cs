using System;

namespace osu_common
{
    /// <summary>
    /// Account privileges as flags. Callers test Supporter also as the number 4.
    /// </summary>
    [Flags]
    internal enum Permissions
    {
        BAT = 2,
        Supporter = 4
    }
}
