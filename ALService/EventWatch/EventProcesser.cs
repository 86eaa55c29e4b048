/*
 * Runs an action over queued DCSpyEventArgs on a BackgroundWorker thread, in arrival order.
 * EnqueueEvent adds an item under a lock and sets a manual-reset signal. OnDoWork waits on that
 * signal, resets it and drains the queue one item at a time. It holds the lock only while taking
 * each item, so producers are not blocked while the action runs.
 */
using ALService.EventWatch.Factory;
using ALService.Infrastructure;
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace ALService.EventWatch
{
    class EventProcesser : BackgroundWorker
    {
        private Action<DCSpyEventArgs> processAction;
        /// <summary>
        /// Manual reset: the signal stays set until OnDoWork resets it, so a Set that happens while
        /// the worker is busy is not lost.
        /// </summary>
        private EventWaitHandle queueIsNotEmpty = new ManualResetEvent(false);
        private readonly Queue<DCSpyEventArgs> eventQueue = new Queue<DCSpyEventArgs>();

        public EventProcesser(Action<DCSpyEventArgs> processAction)
        {
            this.processAction = processAction;
            WorkerSupportsCancellation = true;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            while (!CancellationPending)
            {
                try
                {
                    // The wait times out every second, so a cancellation ends the loop even while
                    // no events arrive.
                    while (!CancellationPending && queueIsNotEmpty.WaitOne(1000))
                    {
                        // Reset comes before the queue is read, so an event enqueued after this
                        // point sets the signal again and is picked up by the next wait at the
                        // latest.
                        queueIsNotEmpty.Reset();

                        int count = 0;
                        lock (eventQueue)
                        {
                            count = eventQueue.Count;
                        }
                        while (count > 0)
                        {
                            DCSpyEventArgs ea;
                            lock (eventQueue)
                            {
                                count = eventQueue.Count;
                                // continue jumps back to the loop test, which sees count as 0 and
                                // ends the drain.
                                if (count == 0)
                                {
                                    continue;
                                }
                                ea = eventQueue.Dequeue();
                            }
                            try
                            {
                                // Exceptions from the action are logged per item, so one bad event
                                // does not stop the rest.
                                processAction(ea);
                            }
                            catch (Exception exc)
                            {
                                TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, exc);
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.Core, exc);
                    // Any other failure pauses the worker for 10 seconds before it resumes
                    // waiting.
                    Thread.Sleep(10000);
                }
            }
        }

        public void EnqueueEvent(DCSpyEventArgs ea)
        {
            lock (eventQueue)
            {
                eventQueue.Enqueue(ea);
                queueIsNotEmpty.Set();
            }
        }
    }
}
