using System;

/// <summary>
/// Dynamic music volume: the track plays at the music volume lowered by a level (0 to 1), and a
/// pulse lifts it back for a moment. It sets the volume of AudioEngine's stream itself, so
/// AudioEngine's own volume changes take over again.
/// </summary>
internal class AudioVolumeController
{
    private const int PulseLength = 250;

    private float level;
    private int pulses;

    /// <summary>
    /// Starts at the level that the configured dim level gives (30 lowers the music by 30%).
    /// </summary>
    internal AudioVolumeController()
    {
        level = Math.Max(0, Math.Min(100, ConfigManager.DimLevel)) / 100f;
    }

    /// <summary>
    /// Whether there is a track whose volume it can control.
    /// </summary>
    internal bool TryEnable()
    {
        return AudioEngine.IsTrackLoaded;
    }

    /// <summary>
    /// Lowers the music by the level; delay is how many milliseconds from now that happens (0: at
    /// once).
    /// </summary>
    internal void Apply(float level, int delay)
    {
        this.level = Math.Max(0, Math.Min(1, level));
        if (delay <= 0)
            SetVolume(1 - this.level);
        else
            GameHost.Scheduler.Add(() => SetVolume(1 - this.level), delay);
    }

    /// <summary>
    /// Lifts the music by amount (more with a longer combo, up to twice at 200) for a quarter of a
    /// second, then lowers it back to the level.
    /// </summary>
    internal void Pulse(float amount, int combo)
    {
        float lift = Math.Max(0, amount) * (1 + Math.Min(200, Math.Max(0, combo)) / 200f);
        SetVolume(Math.Min(1, 1 - level + lift));
        pulses++;
        GameHost.Scheduler.Add(() =>
        {
            if (--pulses == 0)
                SetVolume(1 - level);
        }, PulseLength);
    }

    private static void SetVolume(float factor)
    {
        if (AudioEngine.IsTrackLoaded)
            Un4seen.Bass.Bass.BASS_ChannelSetAttribute(AudioEngine.AudioStream, Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, AudioEngine.MusicVolume / 100f * factor);
    }
}
