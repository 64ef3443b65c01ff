/// <summary>
/// Remembers the last point that the running frame passed, so that a hang can be placed.
/// </summary>
internal static class PerformanceMonitor
{
    internal static int LastCheckpoint;

    internal static int LastCheckpointTime;

    internal static void Checkpoint(int id)
    {
        LastCheckpoint = id;
        LastCheckpointTime = GameHost.Time;
    }
}
