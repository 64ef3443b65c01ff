using System;

/// <summary>
/// The kind bits of a hit object, as the type field of a beatmap file's hit object line stores
/// them: 1 circle, 2 slider, 4 starts a new combo, 8 spinner.
/// </summary>
[Flags]
internal enum HitObjectType
{
    None = 0,
    Normal = 1,
    Circle = Normal,
    Slider = 2,
    NewCombo = 4,
    Spinner = 8
}
