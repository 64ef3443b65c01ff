using System;

namespace osu_common
{
    /// <summary>
    /// Where a skin element may be looked up: the built-in art, the user's skin, the beatmap's
    /// folder, or a combination (callers also pass 7 for All and 4 for Beatmap as numbers).
    /// </summary>
    [Flags]
    internal enum SkinSource
    {
        Osu = 1,
        Skin = 2,
        Beatmap = 4,
        ExceptBeatmap = Osu | Skin,
        All = Osu | Skin | Beatmap
    }
}
