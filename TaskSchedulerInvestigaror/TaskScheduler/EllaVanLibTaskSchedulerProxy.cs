/*
 * Reads scheduled tasks through the EllaVanLib ScheduledTasks wrapper. Connect must run first to
 * create the wrapper for a computer name. GetTasks then opens each task by name and copies its
 * account, last run time and name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaskSchedulerInvestigaror.TaskScheduler
{
    class EllaVanLibTaskSchedulerProxy : ITaskSchedulerProxy
    {
        private EllaVanLib.TaskScheduler.ScheduledTasks scheduler;

        public IEnumerable<Task> GetTasks()
        {
            // The Select is deferred, so each enumeration of the result opens every task again. A
            // task that fails to open yields an entry holding only its name and the exception.
            return scheduler.GetTaskNames().Select(x =>
            {
                try
                {
                    EllaVanLib.TaskScheduler.Task task = scheduler.OpenTask(x);
                    return new Task { AccountName = task.AccountName, MostRecentRunTime = task.MostRecentRunTime, Name = task.Name };

                }
                catch (Exception ex)
                {
                    return new Task { Name = x, Exception = ex };
                }
            });
        }

        public ITaskSchedulerProxy Connect(string compName)
        {
            scheduler = new EllaVanLib.TaskScheduler.ScheduledTasks(compName);
            return this;
        }
    }
}
