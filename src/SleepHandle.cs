using System.Threading;

/// <summary>
/// Lets a worker thread sleep until a time runs out or another thread wakes it.
/// </summary>
internal class SleepHandle
{
    private readonly AutoResetEvent wake = new AutoResetEvent(false);

    /// <summary>
    /// Sleeps for milliseconds, or less when Wake is called meanwhile; a Wake that came while the
    /// thread was awake ends the next sleep at once.
    /// </summary>
    internal void Sleep(int milliseconds)
    {
        wake.WaitOne(milliseconds);
    }

    internal void Wake()
    {
        wake.Set();
    }
}
