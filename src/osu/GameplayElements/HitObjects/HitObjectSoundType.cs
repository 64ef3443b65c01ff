using System;

namespace osu.GameplayElements.HitObjects
{
    /// <summary>
    /// The additions a hit object sounds with, one bit each, as a beatmap file stores them.
    /// </summary>
    [Flags]
    internal enum HitObjectSoundType
    {
        None = 0,
        Normal = 1,
        Whistle = 2,
        Finish = 4,
        Clap = 8
    }
}
