/*
 * Unlocks the object given to the constructor and records the run on the base class's Session:
 * caller, text, Running status and start time first, then either a success description and Done,
 * or the error text and Error. Exceptions are caught, traced and not rethrown, so the outcome
 * reaches the caller only through Succeded, ErrorMsg and Session.
 */
using System;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;
using ALService.Properties;

namespace ALService.Tasks
{
    internal class TaskUnlock : Task
    {
        public TaskUnlock(ALObj obj)
            : base(obj)
        { 
        }

        public TaskUnlock(ALObj obj, string callerSid)
            : base(obj, callerSid)
        {
        }

        protected override void Do()
        {
            try
            {
                // Set first and cleared in the catch, so it stays true only if every step
                // finishes.
                Succeded = true;
                Session.CallerSid = Caller;
                Session.Text = string.Format(Resources.TaskTemplate, Resources.UnlockString, Caller);
                Session.Status = TaskStatuses.Running;
                Session.StartTime = DateTime.Now;
                // If this throws, Done is never set and the catch marks the session Error.
                Obj.Unlock();

                Session.Description = string.Format(Resources.TaskSuccess, Session.Text);
                Session.FinishTime = DateTime.Now;
                Session.Status = TaskStatuses.Done;
            }
            catch (Exception e)
            {
                ErrorMsg = e.Message;
                Succeded = false;
                Session.ErrorText = e.Message;
                Session.Description = string.Format(Resources.TaskError, Session.Text, Session.ErrorText);
                Session.FinishTime = DateTime.Now;
                Session.Status = TaskStatuses.Error;
                TraceLog.Instance.TraceError(TraceSubsystem.AccountManagement, e);
            }
        }

        protected override string CurrentOperation
        {
            get { return Resources.UnlockOperation; }
        }
    }
}
