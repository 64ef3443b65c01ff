using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using osu_common.Helpers;

/// <summary>
/// Runs work on the game's update thread: queued tasks run at the start of the next frame, delayed
/// ones once their time has come.
/// </summary>
internal class Scheduler
{
    private readonly List<VoidDelegate> queue = new List<VoidDelegate>();
    private readonly List<KeyValuePair<long, VoidDelegate>> delayed = new List<KeyValuePair<long, VoidDelegate>>();
    private readonly Stopwatch clock = Stopwatch.StartNew();
    private int mainThreadId = Thread.CurrentThread.ManagedThreadId;

    /// <summary>
    /// Makes the calling thread the one that Update runs on.
    /// </summary>
    internal void SetMainThread()
    {
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    /// <summary>
    /// Runs the task at once on the update thread, and on the next frame from another thread.
    /// </summary>
    internal void Add(VoidDelegate task)
    {
        Add(task, false);
    }

    /// <summary>
    /// Unless forceScheduled is set, a task added from the update thread itself runs at once.
    /// </summary>
    internal void Add(VoidDelegate task, bool forceScheduled)
    {
        if (!forceScheduled && Thread.CurrentThread.ManagedThreadId == mainThreadId)
        {
            task();
            return;
        }
        lock (queue)
            queue.Add(task);
    }

    internal void Add(VoidDelegate task, int delayMilliseconds)
    {
        lock (queue)
            delayed.Add(new KeyValuePair<long, VoidDelegate>(clock.ElapsedMilliseconds + delayMilliseconds, task));
    }

    /// <summary>
    /// Runs what is due; a task that queues another leaves it for the next frame.
    /// </summary>
    internal void Update()
    {
        List<VoidDelegate> due;
        lock (queue)
        {
            due = new List<VoidDelegate>(queue);
            queue.Clear();
            long now = clock.ElapsedMilliseconds;
            for (int i = 0; i < delayed.Count; i++)
            {
                if (delayed[i].Key > now)
                    continue;
                due.Add(delayed[i].Value);
                delayed.RemoveAt(i--);
            }
        }
        foreach (VoidDelegate task in due)
            task();
    }
}
