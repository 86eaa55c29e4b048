/*
 * Fans process-lookup requests out to one worker queue per client name. Events from one client are
 * handled one at a time in arrival order, while different clients proceed in parallel. Enqueue
 * creates a client's AsyncEventQueue the first time it sees the name and puts the event on a
 * shared queue. A single pool-thread Loop, started by the constructor, wakes on a manual-reset
 * event and moves each item to its client's queue. Each AsyncEventQueue runs at most one pool work
 * item at a time, passing events to ProcessFinder.GetProcessInfo.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading;
using ALService.Infrastructure;

namespace ALService.EventWatch.ProcessFinding
{
    internal class EventSearchQueue
    {
        private readonly ProcessFinder processFinder;

        /// <summary>
        /// Guarded by locking on itself. The same lock also guards the queues dictionary.
        /// </summary>
        private Queue<ProcessEventArgs> searchQueue = new Queue<ProcessEventArgs>();
        /// <summary>
        /// Set by Enqueue and reset by Loop before draining, so an item added mid-drain sets it
        /// again and triggers another pass.
        /// </summary>
        private EventWaitHandle queueIsNotEmpty = new ManualResetEvent(false);

        /// <summary>
        /// Entries are added but never removed, so each client name keeps its AsyncEventQueue for
        /// the life of this object.
        /// </summary>
        private Dictionary<string, AsyncEventQueue> queues = new Dictionary<string, AsyncEventQueue>();

        public EventSearchQueue(ProcessFinder finder)
        {
            processFinder = finder;

            // The dispatcher runs on a pool thread for as long as WaitOne returns true. An
            // exception ends it after tracing.
            ThreadPool.QueueUserWorkItem(o => Loop());
        }

        public void Enqueue(ProcessEventArgs ea)
        {
            try
            {
                lock (searchQueue)
                {
                    // The per-client queue must exist before the event is queued, because Loop
                    // looks it up with the indexer, which throws on a missing key.
                    if (!queues.ContainsKey(ea.ClientName))
                    {
                        queues.Add(ea.ClientName, new AsyncEventQueue(processFinder));
                    }

                    searchQueue.Enqueue(ea);
                    queueIsNotEmpty.Set();
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
            }
        }

        private void Loop()
        {
            try
            {
                while (queueIsNotEmpty.WaitOne())
                {
                    // Reset happens before the count is read, so a Set from a concurrent Enqueue
                    // after this point is not lost.
                    queueIsNotEmpty.Reset();

                    int queueCount = 0;
                    lock (searchQueue)
                    {
                        queueCount = searchQueue.Count;
                    }

                    // Each item is moved under its own lock acquisition so Enqueue can interleave.
                    // The recheck inside ends the drain once the queue is empty.
                    while (queueCount > 0)
                    {
                        lock (searchQueue)
                        {
                            queueCount = searchQueue.Count;
                            if (queueCount == 0)
                            {
                                break;
                            }
                            ProcessEventArgs ea = searchQueue.Dequeue();

                            string name = ea.ClientName;

                            AsyncEventQueue queue = queues[name];
                            // AsyncEventQueue.Enqueue takes its own lock while searchQueue is
                            // held. Locks are always taken in the order searchQueue, then queue.
                            queue.Enqueue(ea);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
            }
        }
    }

    /// <summary>
    /// Serializes work for one client: events go through processFinder one by one, on at most one
    /// pool work item at a time.
    /// </summary>
    internal class AsyncEventQueue
    {
        private readonly ProcessFinder processFinder;
        private readonly object csObj = new object();

        /// <summary>
        /// True from the moment a worker is queued until that worker finds the queue empty under
        /// the lock. It is read and written only under the queue lock.
        /// </summary>
        private volatile bool running = false;
        private readonly Queue<ProcessEventArgs> queue = new Queue<ProcessEventArgs>();

        public AsyncEventQueue(ProcessFinder finder)
        {
            processFinder = finder;
        }

        public void Enqueue(ProcessEventArgs ea)
        {
            lock (queue)
            {
                queue.Enqueue(ea);
                // queue.Count > 0 always holds right after the Enqueue above, so only running
                // decides whether to start a worker.
                if (!running && queue.Count > 0)
                {
                    ThreadPool.QueueUserWorkItem(o => Loop());
                    running = true;
                }
            }
        }

        /// <summary>
        /// Drains the queue, then clears running under the lock so the next Enqueue starts a new
        /// loop; an event enqueued after the last count check, while running was still set, gets
        /// a new loop here.
        /// </summary>
        private void Loop()
        {
            try
            {
                while (SyncQueueCount > 0)
                {
                    ProcessEventArgs ea;

                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            continue;
                        }
                        ea = queue.Dequeue();
                    }
                    // The event is dequeued under the lock but processed outside it, so Enqueue is
                    // not blocked while GetProcessInfo runs.
                    processFinder.GetProcessInfo(ea);
                }
            }
            catch (Exception ex)
            {
                // An exception from GetProcessInfo ends this drain, but the block below still
                // starts a new worker if items remain.
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
            }

            lock (queue)
            {
                running = queue.Count > 0;
                if (running)
                    ThreadPool.QueueUserWorkItem(o => Loop());
            }
        }

        private int SyncQueueCount
        {
            get
            {
                int ret;
                lock (queue)
                {
                    ret = queue.Count;
                }

                return ret;
            }
        }
    }
}
