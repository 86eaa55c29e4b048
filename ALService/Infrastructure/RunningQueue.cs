/*
 * Runs queued actions one at a time, in enqueue order, on a single background thread started by
 * the constructor. Enqueue and the worker share the queue under its lock, and a manual-reset event
 * wakes the worker when work arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ALService.Infrastructure
{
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
                lock (actions)
                {
                    actionsCount = actions.Count;
                    // The reset happens under the same lock that Enqueue holds when it calls Set,
                    // so an action added after this point sets the event again and is not missed.
                    queueIsNotEmpty.Reset();
                }

                while (actionsCount > 0)
                {
                    Action action;
                    lock (actions)
                        action = actions.Dequeue();
                    action();
                    lock (actions)
                        actionsCount = actions.Count;
                }
            }
        }

        public void Enqueue(Action action)
        {
            lock (actions)
            {
                actions.Enqueue(action);
                queueIsNotEmpty.Set();
            }
        }

        private Queue<Action> actions = new Queue<Action>();
        private readonly EventWaitHandle queueIsNotEmpty = new ManualResetEvent(false);
    }
}
