/*
 * Investigates the scheduled tasks on a computer for one account. It resolves the SID, connects to
 * the task service in one child step, then lists and reports the matching tasks in a second step.
 * The connection tries the COM API first and falls back to the EllaVanLib wrapper.
 */
using System;
using System.Collections.Generic;
using ALService;
using ALService.Examination;
using ALService.Examination.Results;
using ALService.Infrastructure;
using Microsoft.Win32;
using TaskSchedulerInvestigaror.TaskScheduler;

namespace TaskSchedulerInvestigaror
{
    /// <summary>
    /// Gets schedule tasks
    /// </summary>
    public class TasksInvestigator : DefaultInvestigator<TasksInvestigationResult>
    {
        public override InvestigationResult ControlledInvestigate(TasksInvestigationResult result, System.Security.Principal.SecurityIdentifier sid, string computerName, System.Security.Principal.SecurityIdentifier callerSid)
        {
            ITaskSchedulerProxy scheduler;
            IEnumerable<Task> tasks;

            Func<InvestigationResult, ITaskSchedulerProxy> conn = x => Connect(x);
            // The steps run in order. The first DoChildAction assigns scheduler through its out
            // parameter, and the second step's lambda reads that same local, so the lambda must
            // not run before the connection step has finished.
            return ResolveSID(result, sid)
                .DoChildAction(conn, string.Format(Strings.ConnectingTask, computerName), out scheduler)
                .DoChildAction((TasksInvestigationResult x) => x.GetTasks(scheduler), Strings.GettingTasks, out tasks)
                .FinishedSuccessfull();
        }

        ITaskSchedulerProxy Connect (InvestigationResult res )
        {
            try
            {
                return new TaskSchedulerAPI().Connect(res.UNCComputerName);
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                // Reached when the COM service object cannot be created or connected. An exception
                // thrown here is not caught and goes to the caller.
                return new EllaVanLibTaskSchedulerProxy().Connect(res.UNCComputerName);
            }
        }

        protected override string TaskDescription => Strings.TaskDescription;
    }
}
