/// <summary>
/// An object of a beatmap that the player hits: circle, slider, spinner, or a mode's own kinds.
/// </summary>
internal abstract class HitObject
{
}
