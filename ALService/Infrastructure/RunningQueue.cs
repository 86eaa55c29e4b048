using System;
using System.Collections.Generic;
using System.Threading;

namespace ALService.Infrastructure
{
    /// <summary>
    /// Runs queued actions one by one, in order, on a single background thread started by the
    /// constructor.
    /// </summary>
    class RunningQueue
    {
        public RunningQueue()
        {
            new Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (queueIsNotEmpty.WaitOne())
            {
                var actionsCount = 0;
                lock (threads)
                {
                    // The event is reset under the lock so an Enqueue arriving later sets it again
                    // and no action is missed.
                    actionsCount = threads.Count;
                    queueIsNotEmpty.Reset();
                }

                while (actionsCount > 0)
                {
                    Action action;
                    lock (threads)
                        action = threads.Dequeue();
                    // Runs outside the lock so actions can enqueue more work; an exception thrown
                    // here ends the loop thread and stops the queue for good.
                    action();
                    lock (threads)
                        actionsCount = threads.Count;
                }
            }
        }

        public void Enqueue(Action action)
        {
            lock (threads)
            {
                threads.Enqueue(action);
                queueIsNotEmpty.Set();
            }
        }

        private Queue<Action> threads = new Queue<Action>();
        private readonly EventWaitHandle queueIsNotEmpty = new ManualResetEvent(false);
    }
}
