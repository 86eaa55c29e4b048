/*
 * Schedules a lockout examination of one account on one computer as a background task. The
 * constructor settles the target computer name, then creates an InvestigationResult session in
 * Scheduled state with a formatted operation name and description. Do later hands the account SID,
 * computer name, caller SID and that same session to ExaminationManager.
 */
using System;
using System.Linq;
using System.Net;
using ALService.Entities.ALInfos;
using ALService.Examination.Results;
using ALService.Infrastructure;
using ALService.Properties;
using ALService.Tasks;

namespace ALService.Examination
{
    internal class ExaminationTask: Tasks.Task
    {
        public string ComputerName { get; private set; }

        public ExaminationTask(ALObj obj, string computerName)
            : this(obj, computerName, "")
        {
        }

        public ExaminationTask(ALObj obj)
            : this(obj, "")
        {
        }

        public ExaminationTask(ALObj alObj, string computerName, string callerSid)
            : base(alObj, callerSid)
        {
            // Leading and trailing backslashes are dropped, so "\\PC01" becomes "PC01". An empty
            // name falls back to the account's workstation, and if that is empty too the
            // constructor throws.
            computerName = computerName.Trim('\\');

            if (String.IsNullOrEmpty(computerName))
            {
                computerName = Obj.Workstation;
            }

            if (String.IsNullOrEmpty(computerName))
            {
                throw new Exception("Examination error: Empty computer name");
            }

            try
            {
                // A name that resolves to a loopback address is replaced by the host's DNS name. A
                // lookup failure is only traced, and the name is kept as given.
                if (Dns.GetHostAddresses(computerName).Any(IPAddress.IsLoopback)) // name is localhost
                {
                    computerName = Dns.GetHostEntry(computerName).HostName;
                }
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, e); // ignore error
            }

            ComputerName = computerName;

            string opName = String.Format(Resources.ExamineTaskTemplate, 
                "Lockout examination", ComputerName.Trim('\\'), Caller);

            Session = InvestigationResult.CreateInvestigationResult<InvestigationResult>(
                Obj.Sid.Value, 
                computerName, 
                opName, 
                Caller, 
                null, 
                TaskStatuses.Scheduled);

            Session.Description = String.Format(Resources.ExamineDesc, ComputerName, Obj.FullName);
        }

        protected override void Do()
        {
            ExaminationManager.Instance.Examine(
                Obj.Sid, ComputerName, CallerSid, Session);

            // Succeded is set only when Examine returns without throwing.
            Succeded = true;
        }

        protected override string CurrentOperation
        {
            get
            {
                return Resources.ExamineOperation;
            }
        }
    }
}
