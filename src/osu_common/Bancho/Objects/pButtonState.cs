using System;

namespace osu_common.Bancho.Objects
{
    /// <summary>
    /// Buttons held in a replay frame: the first and second left and right inputs (mouse buttons
    /// or the keys bound to them).
    /// </summary>
    [Flags]
    internal enum pButtonState : byte
    {
        None = 0,
        Left1 = 1,
        Right1 = 2,
        Left2 = 4,
        Right2 = 8
    }
}
