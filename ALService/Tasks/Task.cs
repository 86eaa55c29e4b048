using System;
using System.ServiceModel;
using System.Security.Principal;
using System.Threading;
using ALService.Infrastructure;
using ALService.Entities.ALInfos;

namespace ALService.Tasks
{
    /// <summary>
    /// Base for queued account operations; captures the caller identity at construction and tracks
    /// status through Session.
    /// </summary>
    abstract class Task
    {
        /// <summary>
        /// Incremented atomically, so tasks created at the same moment on two threads receive
        /// different Ids.
        /// </summary>
        private static int nextId;
        
        public ALObj Obj { get; set; }

        public string ErrorMsg { get; protected set; }

        public bool Succeded { get; protected set; }

        public SecurityIdentifier CallerSid { get; protected set; } 

        public Task(ALObj obj) : this(obj, null)
        { }
        
        string caller = "";
        public Task(ALObj obj, string callerSid)
        {
            Obj = obj;
            try
            {
                FillCaller(callerSid);
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
            }
            Id = NextId;
        }

        /// <summary>
        /// With no SID given, the identity comes from the current WCF call, which throws outside a
        /// call; the constructor logs that and leaves CallerSid null. A string that is not a valid
        /// SID is kept as a plain caller name.
        /// </summary>
        private void FillCaller(string callerSid)
        {
            if (string.IsNullOrEmpty(callerSid))
            {
                CallerSid = ServiceSecurityContext.Current.WindowsIdentity.User;
                return;
            }

            try
            {
                CallerSid = new SecurityIdentifier(callerSid);

            }
            catch
            {
                caller = callerSid;
            }

        }

        public SessionElem Session { get; set; }

        /// <summary>
        /// Precedence: raw caller string, then the account name translated from the SID, then the
        /// SID text if translation fails.
        /// </summary>
        public string Caller
        {
            get
            {
                if (!string.IsNullOrEmpty(caller))
                    return caller;
                if (CallerSid == null)
                    return "";
                string callerName = CallerSid.Value;
                try
                {
                    callerName = new SecurityIdentifier(callerName).Translate(typeof(NTAccount)).Value;
                }
                catch
	            {
                }
                return callerName;
            }
        }

        private void FillCurrentOperation()
        {
            try
            {    
                string op = CurrentOperation;
                if (string.IsNullOrEmpty(op))
                    return;
                var obj = ALInfo.Instance.GetALObj(new SecurityIdentifier(Session.SID));
                if (obj == null)
                    return;
                obj.CurrentOperation = op;
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, e);
            }
        }
        private void CleanCurrentOperation()
        {
            try
            {
                var obj = ALInfo.Instance.GetALObj(new SecurityIdentifier(Session.SID));
                if (obj == null)
                    return;
                obj.CurrentOperation = "";
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, e);
            }
        }

        /// <summary>
        /// Session must be set before running. If Do throws, CleanCurrentOperation is skipped and
        /// the object keeps showing the operation.
        /// </summary>
        public void RunTask()
        {
            Session.StartTime = DateTime.Now;
            Session.Status = TaskStatuses.Running;
            FillCurrentOperation();
            Do();
            CleanCurrentOperation();
            TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "Task run status: {0}", Succeded ? "Succeded" : "Failed: " + ErrorMsg);
        }

        protected abstract void Do();

        protected virtual string CurrentOperation
        {
            get { return ""; }
        }

        public int Id { get; private set; }

        private static int NextId
        {
            get
            {
                return Interlocked.Increment(ref nextId);
            }
        }

        public TaskStatuses TaskStatus
        {
            get
            {
                if (Session != null)
                {
                    return Session.Status;
                }
                else
                {
                    return TaskStatuses.Scheduled;
                }
            }
        }
    }
}
