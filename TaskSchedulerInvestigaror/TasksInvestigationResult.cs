/*
 * Turns the task list from a proxy into report entries. Each task that failed to read becomes a
 * child action finished with an error. Each readable task whose account resolves to the
 * investigated SID becomes a child action finished successfully, and those tasks are returned.
 */
using ALService.Examination;
using ALService.Examination.Results;
using System.Collections.Generic;
using ALService.Infrastructure;
using System.Linq;
using System;
using TaskSchedulerInvestigaror.TaskScheduler;
using System.Security.Principal;

namespace TaskSchedulerInvestigaror
{
    public class TasksInvestigationResult : InvestigationResult
    {
        private static string GetTaskErrorText(string taskname) => string.Format(Strings.TaskError, taskname);

        internal IEnumerable<Task> GetTasks (ITaskSchedulerProxy scheduler)
        {
            var tasks = scheduler.GetTasks();
            // Both counts enumerate the deferred sequence, so the proxy reads every task again for
            // each count.
            ALService.TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "alltasks count: {0}, exceptions count: {1}", tasks.Count(), tasks.Where(x => x.Exception != null).Count());

            tasks
                .Where(x => (x.Exception != null))
                .ToList()
                .ForEach(task => Parent.DoChildAction(x => x.FinishedWithError(new InvestigationException(task.Exception, FailType.JSError)),
                   GetTaskErrorText(task.Name)));

            var usertasks =
                tasks
                .Where(x => (x.Exception == null))
                .Where(x =>
                {
                    try
                    {
                        // Compares the translated SID string with SID. A null or unresolvable
                        // account name makes the constructor or Translate throw, and the catch
                        // leaves that task out.
                        return new NTAccount(x.AccountName).Translate(typeof(SecurityIdentifier)).Value.Equals(SID);
                    }
                    catch
                    {
                        return false;
                    }
                });
            
            CreateReportForTasks(usertasks);
            // usertasks is deferred: when a caller enumerates it, the proxy read and the account
            // translation run again.
            return usertasks;
        }
        
        private string CreateText(Task task)
        {
            // An unset run time, default(DateTime), is shown as "Never" instead of a formatted
            // date.
            var lastruntime = (task.MostRecentRunTime == default(DateTime)) ? "Never" : GetDateTimeFormat(task.MostRecentRunTime);
            return string.Format(Strings.TaskFounded, task.Name, lastruntime);
        }

        /// <summary>
        /// ToList forces every child action to be created before any of them is marked as finished.
        /// </summary>
        internal void CreateReportForTasks(IEnumerable<Task> tasks) => tasks
            .Select(CreateText)
            .Select(x => Parent.DoChildAction(x, nodataType: FailType.JSError))
            .ToList()
            .ForEach(x => x.FinishedSuccessfull());
	}
}
