using System;
using System.Collections.Generic;
using System.Threading;

namespace osu_common.Libraries.NetLib
{
    /// <summary>
    /// Runs requests in the background: they wait in a queue, and up to four worker threads
    /// perform them in the order they were added. A worker ends when the queue is empty.
    /// </summary>
    internal static class NetManager
    {
        private const int MaxWorkers = 4;

        private static readonly Queue<NetRequest> queue = new Queue<NetRequest>();

        private static int workers;

        internal static void AddRequest(NetRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            lock (queue)
            {
                queue.Enqueue(request);
                if (workers >= MaxWorkers)
                    return;
                workers++;
            }
            new Thread(Work) { IsBackground = true, Name = "NetManager" }.Start();
        }

        private static void Work()
        {
            while (true)
            {
                NetRequest request;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        workers--;
                        return;
                    }
                    request = queue.Dequeue();
                }
                try
                {
                    request.Perform();
                }
                catch (Exception e)
                {
                    // A completion handler threw; the worker carries on with the next request.
                    Console.Error.WriteLine("NetManager: " + e);
                }
            }
        }
    }
}
