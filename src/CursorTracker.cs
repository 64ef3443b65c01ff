/// <summary>
/// The play screen's record of the cursor's path; a play holds one while it runs.
/// </summary>
internal class CursorTracker
{
}
