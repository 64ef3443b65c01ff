using System;

/// <summary>
/// Game-wide notices that a play screen listens to while it runs.
/// </summary>
internal static class EventManager
{
    /// <summary>
    /// The window changed size or mode.
    /// </summary>
    internal static event EventHandler WindowChanged;

    /// <summary>
    /// A beatmap finished loading.
    /// </summary>
    internal static event EventHandler BeatmapLoaded;

    /// <summary>
    /// A setting changed.
    /// </summary>
    internal static event EventHandler SettingsChanged;
}
