using System;
using System.Threading;

namespace ALService
{
    /// <summary>
    /// An event whose handlers may be added, removed and raised from any thread. With
    /// waitFromOtherThread the handlers run on a background thread of their own while the raiser
    /// waits for them, so they never run inside the locks that the raising thread holds.
    /// </summary>
    public class ThreadSafetyEventProxy<T> where T : EventArgs
    {
        private readonly bool waitFromOtherThread;
        private readonly object csEvent = new object();
        private EventHandler<T> handlers;

        public ThreadSafetyEventProxy(bool waitFromOtherThread)
        {
            this.waitFromOtherThread = waitFromOtherThread;
        }

        public event EventHandler<T> Event
        {
            add { lock (csEvent) handlers += value; }
            remove { lock (csEvent) handlers -= value; }
        }

        public void RaiseEvent(object sender, T args)
        {
            EventHandler<T> current;
            lock (csEvent)
                current = handlers;
            if (current == null)
                return;

            if (!waitFromOtherThread)
            {
                current(sender, args);
                return;
            }

            Exception error = null;
            var thread = new Thread(() =>
            {
                try { current(sender, args); }
                catch (Exception e) { error = e; }
            });
            thread.IsBackground = true;
            thread.Start();
            thread.Join();
            if (error != null)
                throw error;
        }

        public void SetEventToNull()
        {
            lock (csEvent)
                handlers = null;
        }
    }
}
