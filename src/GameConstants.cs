/// <summary>
/// Score totals and per-judgement point values shared as static fields.
/// </summary>
static class GameConstants
{
    internal static int MaxScore = 5000000;
    internal static int Points50 = 50000;
    internal static int Points320 = 320;
    internal static int Points100 = 100;
}
