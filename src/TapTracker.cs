/// <summary>
/// The play screen's record of taps; a play holds one while it runs.
/// </summary>
internal class TapTracker
{
}
