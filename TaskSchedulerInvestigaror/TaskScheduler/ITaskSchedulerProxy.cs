/*
 * Common contract for task sources: connect to a computer, then list tasks.
 */
using System.Collections.Generic;

namespace TaskSchedulerInvestigaror.TaskScheduler
{
    interface ITaskSchedulerProxy
    {
        IEnumerable<Task> GetTasks();
        ITaskSchedulerProxy Connect(string compName);
    }
}
