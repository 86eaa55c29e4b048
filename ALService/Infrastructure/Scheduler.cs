/*
 * Queues account tasks and runs them so that tasks for the same SID run one after another while
 * different SIDs run in parallel. AddTask builds a task by type, and Enqueue puts it on the shared
 * queue, registers it by Id and signals queueIsNotEmpty. The dispatcher thread started by the
 * single instance moves each queued task onto a per-SID queue in queues and starts a worker thread
 * when that SID has none. Every worker drains its queue and removes it once empty. examiningSids
 * holds SIDs with an investigation in progress, which IsUserExamining reads. For example, with
 * A(sid1), B(sid2) and C(sid1) queued, A and B run on separate workers and C runs after A.
 */
namespace ALService.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Principal;
    using System.Threading;

    using global::ALService.Contracts;
    using global::ALService.Entities.ALInfos;
    using global::ALService.Examination;
    using global::ALService.Tasks;

    internal class Scheduler : IScheduler, IInternalSheduler
    {
        /// <summary>
        /// Shared dispatch queue; its lock also guards allTasks and the Set and Reset calls on
        /// queueIsNotEmpty.
        /// </summary>
        private Queue<Task> tasks = new Queue<Task>();

        /// <summary>
        /// Nothing here removes entries, so status and session lookups still work after a task has
        /// run.
        /// </summary>
        private Dictionary<int, Task> allTasks = new Dictionary<int, Task>();

        private HashSet<SecurityIdentifier> examiningSids = new HashSet<SecurityIdentifier>();

        /// <summary>
        /// Manual reset, so the dispatcher has to reset it before draining. It is reset under the
        /// tasks lock together with the count read, so a Set from Enqueue is never cleared while
        /// its task waits.
        /// </summary>
        private readonly EventWaitHandle queueIsNotEmpty = new ManualResetEvent(false);

        private Scheduler()
        {
            try
            {
                // A background thread, so the dispatcher does not keep the process alive.
                var thread = new Thread(TaskRunner) { IsBackground = true };
                thread.Start();
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
            }
        }

        public static Scheduler TheInstance { get; private set; }

        static Scheduler()
        {
            // Runs once on first use of the type, so there is one dispatcher thread per process.
            TheInstance = new Scheduler();
        }

        public void AddTask(TaskTypes tt, string ALObjSID, string additionalParameter)
        {
            AddTask(tt, ALObjSID, additionalParameter, "");
        }

        public int AddTaskAndGetID(TaskTypes tt, string ALObjSID, string additionalParameter = "", string callerSid = "")
        {
            return AddTask(tt, ALObjSID, additionalParameter, callerSid);
        }

        public TaskStatuses GetTaskStatus(int id)
        {
            lock (tasks)
            {
                // An unknown Id gives default(TaskStatuses) rather than an exception.
                return allTasks.ContainsKey(id) ? allTasks[id].TaskStatus : default(TaskStatuses);
            }
        }

        public SessionElem GetSessionElem(int taskId)
        {
            var elemId = GetSessionElemId(taskId);
            return SessionManager.Instance.GetElem(elemId);
        }

        public int GetSessionElemId(int taskId)
        {
            int elemId;
            Task task;
            lock (tasks)
            {
                task = allTasks.ContainsKey(taskId) ? allTasks[taskId] : null;
                // -1 is returned when the Id is unknown or the task has no session.
                elemId = task != null && task.Session != null ? task.Session.Id : -1;
            }

            return elemId;
        }

        public int AddTask(TaskTypes tt, string ALObjSID, string additionalParameter, string callerSid)
        {
            int taskId;
            try
            {
                Task task = null;
                // An invalid SID string makes the SecurityIdentifier constructor throw; the catch
                // below logs the error and rethrows it.
                var obj = ALInfo.Instance.GetALObj(new SecurityIdentifier(ALObjSID));
                if (obj == null)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, "Cannot find alobj for task, creating...");
                    // An object that ALInfo does not know is still given a task, built from the
                    // SID alone.
                    obj = new ALObj(new SecurityIdentifier(ALObjSID));
                }

                // A type not listed here leaves task null. Enqueue ignores a null task, and
                // reading task.Id then throws, which is logged and rethrown.
                switch (tt)
                {
                    case TaskTypes.Unlock:
                        if (obj != null)
                        {
                            task = new TaskUnlock(obj, callerSid);
                        }

                        break;
                    case TaskTypes.PasswordReset:
                        if (obj != null)
                        {
                            task = new TaskPwdReset(obj, additionalParameter, callerSid);
                        }

                        break;
                    case TaskTypes.Investigate:
                        if (obj != null)
                        {
                            lock (examiningSids)
                            {
                                // The SID is marked before the task is queued, so IsUserExamining
                                // is already true while the investigation waits its turn.
                                examiningSids.Add(obj.Sid);
                                task = new ExaminationTask(obj, additionalParameter, callerSid);
                            }
                        }

                        break;
                    case TaskTypes.NextLogonPwdReset:
                        if (obj != null)
                        {
                            task = new TaskPwdLastSet(obj, callerSid);
                        }

                        break;
                }

                Enqueue(task, tt, obj);
                taskId = task.Id;
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(
                    TraceSubsystem.Core, "Task {0} for {1} raised exception {2}", tt, ALObjSID, e);
                throw;
            }

            return taskId;
        }

        private void Enqueue(Task task, TaskTypes tt, ALObj obj)
        {
            try
            {
                if (task != null)
                {
                    lock (tasks)
                    {
                        tasks.Enqueue(task);
                        // Queue, registry and session are all updated under one lock, so
                        // GetTaskStatus never sees a queued task that is missing from allTasks.
                        allTasks.Add(task.Id, task);
                        if (task.Session == null)
                        {
                            task.Session = new SessionElem(
                                tt, DateTime.Now, TaskStatuses.Scheduled, obj.Sid.Value, string.Empty);
                        }

                        SessionManager.Instance.AddElem(obj.Sid, task.Session);
                        TraceLog.Instance.TraceInformation(
                            TraceSubsystem.Core, "Task {0} for {1} was successfully added to queue", tt, obj.FullName);
                        // Set inside the lock, so the dispatcher's Reset, which also runs under
                        // this lock, cannot clear this signal before the count includes the task.
                        queueIsNotEmpty.Set();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        private void TaskRunner()
        {
            // WaitOne with no timeout returns only true, so this loop runs for the life of the
            // process.
            while (queueIsNotEmpty.WaitOne())
            {
                try
                {
                    int count;
                    lock (tasks)
                    {
                        count = tasks.Count;
                        // Reset together with the count read. Anything enqueued later sets the
                        // event again and is also picked up by the count re-read inside the loop.
                        queueIsNotEmpty.Reset();
                    }

                    // The count is re-read after each task, so tasks enqueued during the drain are
                    // handled in the same pass.
                    while (count > 0)
                    {
                        try
                        {
                            Task task;
                            lock (tasks)
                            {
                                task = tasks.Dequeue();
                            }

                            var key = task.Obj.Sid;

                            // Locks are always taken as queues first and then the per-SID queue,
                            // here and in the worker, so the two threads cannot deadlock.
                            lock (queues)
                            {
                                if (queues.ContainsKey(key))
                                {
                                    var queue = queues[key];
                                    lock (queue)
                                    {
                                        queue.Enqueue(task);
                                    }
                                }
                                else
                                {
                                    // Called with the queues lock held, which also guards the Add
                                    // inside StartALObjQueue.
                                    StartALObjQueue(key, task);
                                }
                            }

                            lock (tasks)
                            {
                                count = tasks.Count;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure on one task is logged, and the dispatch loop continues.
                            TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
                }
            }
        }

        private void StartALObjQueue(SecurityIdentifier sid, Task task)
        {
            var queue = new Queue<Task>();
            queue.Enqueue(task);
            queues.Add(sid, queue);

            // One worker per SID; it runs that SID's tasks in arrival order and ends when its
            // queue is empty.
            var thread = new Thread(x =>
            {
                int count;
                lock (queue)
                {
                    count = queue.Count;
                }

                while (count != 0)
                {
                    Task workTask;
                    lock (queue)
                    {
                        workTask = queue.Dequeue();
                    }

                    // RunTask runs on this worker, outside any lock, so long tasks do not block
                    // dispatching for other SIDs.
                    workTask.RunTask();
                    lock (examiningSids)
                    {
                        if (workTask is ExaminationTask && workTask.Obj != null)
                        {
                            // Clears the flag set in AddTask once the investigation has run.
                            examiningSids.Remove(workTask.Obj.Sid);
                        }
                    }

                    // The check that the queue is empty and the removal are under the queues
                    // lock, so the dispatcher cannot add a task to a queue no worker drains.
                    lock (queues)
                    {
                        lock (queue)
                        {
                            count = queue.Count;
                        }

                        if (count == 0)
                        {
                            // After removal, the next task for this SID makes the dispatcher start
                            // a new worker.
                            queues.Remove(sid);
                        }
                    }
                }
            })
                         { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Holds a queue for each SID only while a worker for that SID is running.
        /// </summary>
        private Dictionary<SecurityIdentifier, Queue<Task>> queues =
            new Dictionary<SecurityIdentifier, Queue<Task>>();

        /// <summary>
        /// Checks if the user is examining
        /// </summary>
        internal bool IsUserExamining(string sid)
        {
            bool result;
            try
            {
                lock (examiningSids)
                {
                    // The string is converted to a SecurityIdentifier because the set compares SID
                    // values, not text.
                    result = examiningSids.Contains(new SecurityIdentifier(sid));
                }
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, e);
                // A malformed SID string is logged and reported as not examining.
                result = false;
            }

            return result;
        }
    }
}
