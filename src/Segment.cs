/// <summary>
/// A straight piece of a drawn path (a slider's body, a trail).
/// </summary>
internal class Segment
{
}
