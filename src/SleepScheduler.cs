using System.Collections.Generic;
using System.Threading;
using osu_common.Helpers;

/// <summary>
/// Work queued from any thread for a worker thread that sleeps on a SleepHandle: adding a task
/// wakes the worker, and Update runs the queued tasks on it.
/// </summary>
internal class SleepScheduler
{
    private readonly SleepHandle handle;
    private readonly List<VoidDelegate> queue = new List<VoidDelegate>();
    private readonly int workerThreadId;

    /// <summary>
    /// Made on the worker thread, which Update then runs on.
    /// </summary>
    internal SleepScheduler(SleepHandle handle)
    {
        this.handle = handle;
        workerThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    internal void Add(VoidDelegate task)
    {
        Add(task, true);
    }

    /// <summary>
    /// Unless forceScheduled is set, a task added from the worker thread itself runs at once.
    /// </summary>
    internal void Add(VoidDelegate task, bool forceScheduled)
    {
        if (!forceScheduled && Thread.CurrentThread.ManagedThreadId == workerThreadId)
        {
            task();
            return;
        }
        lock (queue)
            queue.Add(task);
        handle.Wake();
    }

    /// <summary>
    /// Runs the queued tasks; false when there were none. Tasks queued meanwhile wait for the next
    /// call.
    /// </summary>
    internal bool Update()
    {
        List<VoidDelegate> due;
        lock (queue)
        {
            if (queue.Count == 0)
                return false;
            due = new List<VoidDelegate>(queue);
            queue.Clear();
        }
        foreach (VoidDelegate task in due)
            task();
        return true;
    }
}
