/*
 * Resets an account's password as a task and records its progress on the task's session. Do marks
 * the session as running, calls ResetPassword with the new password, and then sets Done or Error
 * with finish times and descriptions. Errors are caught here, stored and traced, so they do not
 * leave Do.
 */
using System;

using ALService.Entities.ALInfos;

namespace ALService.Tasks
{
    class TaskPwdReset : Task
    {
        // new account password
        readonly string newPwd;

        /// <summary>
        /// Passes an empty caller SID to the main constructor.
        /// </summary>
        public TaskPwdReset(ALObj obj, string newPwd) : this(obj, newPwd, "")
        {
        }

        public TaskPwdReset(ALObj alObj, string newPwd, string callerSid)
            : base(alObj, callerSid)
		{
            this.newPwd = newPwd;
        }

        protected override void Do()
        {
            try
            {
                // Set before any work starts, so only the catch block can turn it to false.
                this.Succeded = true;

                this.Session.CallerSid = this.Caller;
                this.Session.Text = string.Format(Properties.Resources.TaskTemplate, Properties.Resources.ResetString, this.Caller);
                this.Session.Status = TaskStatuses.Running;
                this.Session.StartTime = DateTime.Now;

                this.Obj.ResetPassword(newPwd);

                this.Session.Description = string.Format(Properties.Resources.TaskSuccess, this.Session.Text);
                this.Session.FinishTime = DateTime.Now;
                this.Session.Status = TaskStatuses.Done;
            }
            catch (Exception ex)
            {
                // The exception message is kept both on the task and on the session, so the error
                // description and the task result both show the same text.
                this.ErrorMsg = ex.Message;
                this.Succeded = false;

                this.Session.ErrorText = ex.Message;
                this.Session.Description = String.Format(global::ALService.Properties.Resources.TaskError, this.Session.Text, this.Session.ErrorText);
                this.Session.FinishTime = DateTime.Now;
                this.Session.Status = TaskStatuses.Error;

                TraceLog.Instance.TraceError(Infrastructure.TraceSubsystem.AccountManagement, ex);
            }
        }


        /// <summary>
        /// Returns the resource text that names this kind of operation.
        /// </summary>
        protected override string CurrentOperation
        {
            get 
            {
                return Properties.Resources.ResetOperation;
            }
        }

    }

}
