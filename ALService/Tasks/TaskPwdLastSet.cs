/*
 * Resets the password-last-set value of the task's object and records the run in its Session:
 * caller, text, status, start and finish times, and a description. Do marks the session Running
 * before the reset and Done after it. Either catch branch marks it Error, stores the exception
 * message in ErrorMsg and Session.ErrorText, and logs it under AccountManagement.
 */
using System;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;
using ALService.Properties;

namespace ALService.Tasks
{
    /// <summary>
    /// Задача сброса своиства PwdLastSet для учетной записи
    /// </summary>
    class TaskPwdLastSet : Task
    {
        /// <summary>
        /// Создает задачу для указанного объекта.
        /// </summary>        
        public TaskPwdLastSet(ALObj obj)
            : base(obj)
        {            
        }

        /// <summary>
        /// Создает задачу для указанного объекта с SID вызывающего.
        /// </summary>        
        public TaskPwdLastSet(ALObj obj, string callerSid)
            : base(obj, callerSid)
        {
        }

        /// <summary>
        /// выполняет непосредственные действия задачи
        /// </summary>
        protected override void Do()
        {
            try
            {

                // Succeded starts as true, and each catch sets it back to false, so it stays true
                // only when every step below completes.
                Succeded = true;
                Session.CallerSid = Caller;
                Session.Text = string.Format(Resources.TaskTemplate, Resources.LastPwdSetString, Caller);
                Session.Status = TaskStatuses.Running;
                Session.StartTime = DateTime.Now;
                // If this call throws, the success description, finish time and Done status below
                // are skipped, and a catch fills them instead.
                Obj.ResetLastPwdSet(); //установка времени последнего изменения пароля
                Session.Description = string.Format(Resources.TaskSuccess, Session.Text);
                Session.FinishTime = DateTime.Now;
                Session.Status = TaskStatuses.Done;
            }
            catch (PwdLastSetException e)
            {
                // A PwdLastSetException message is used as the description unchanged. Any other
                // exception is wrapped in the TaskError template together with the task text.
                ErrorMsg = e.Message;
                Succeded = false;
                Session.ErrorText = e.Message;
                Session.Description = e.Message;
                Session.FinishTime = DateTime.Now;
                Session.Status = TaskStatuses.Error;
                TraceLog.Instance.TraceError(TraceSubsystem.AccountManagement, e);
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

        #region Переопределенные свойства

        /// <summary>
        /// Возвращает текущую операция
        /// </summary>
        protected override string CurrentOperation { get { return Resources.LastPwdSetOperation; } }

        #endregion
    }
}
