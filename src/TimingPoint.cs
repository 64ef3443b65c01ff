/// <summary>
/// A point of a beatmap's timing: from its offset on, the beat length and the sound settings.
/// </summary>
internal class TimingPoint
{
}
