using System;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// State of a match slot as flags. An occupied slot whose player is not playing has none of
    /// them set.
    /// </summary>
    [Flags]
    internal enum SlotStatus : byte
    {
        Open = 1,
        Locked = 2,
        Playing = 4
    }
}
