/*
 * Runs a list of investigators against one computer in list order, with all of them writing into
 * one shared report. It then finishes the report: as a success with a closing text line, or with
 * an error marked as a warning if any investigator throws. Because the list is itself an
 * investigator and a plugin, it can be used wherever a single investigator is expected.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using ALService.Examination.Results;
using ALService.Infrastructure;
using ALService.Properties;
using ALService.Plugins;
using ALService.Tasks;

namespace ALService.Examination
{
    class InvestigatorsList : List<IInvestigator>, IInvestigator, IPlugin
    {
        /// <summary>
        /// Translates the SID to an account name. If translation throws, the warning is traced and
        /// the raw SID string is returned instead, so some text is always produced.
        /// </summary>
        string GetName(SecurityIdentifier sid)
        {
            try
            {
                return sid.Translate(typeof(NTAccount)).Value;
            }
            catch(Exception error)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, error);
                return sid.Value;
            }
        }

        /// <summary>
        /// Investigate computer by unique identifier
        /// </summary>
        public InvestigationResult Investigate(SecurityIdentifier sid, string computerName, SecurityIdentifier caller)
        {
            // Creates the report in Running state, keyed by the target and caller SID strings, and
            // hands it to the overload below.
            var report = InvestigationResult.CreateInvestigationResult<InvestigationResult>(sid.Value, computerName, "", caller.Value, null, TaskStatuses.Running);
            return Investigate(sid, computerName, caller, report);
        }

        public InvestigationResult Investigate(SecurityIdentifier sid, string computerName, SecurityIdentifier caller, InvestigationResult report)
        {
            var actionName = string.Format(Resources.ExaminationText, computerName, GetName(sid));
            try
            {
                // The first investigator to throw stops the rest. Whatever earlier investigators
                // added stays in the report, which is then finished with that error as a warning.
                this.ForEach(x => x.Investigate(sid, computerName, caller, report));
            }
            catch (Exception error)
            {
                return report.FinishedWithError(new InvestigationException(error, FailType.Warning));
            }
            report.AddText(Resources.ExamineDone);
            return report.FinishedSuccessfull();
        }

        public int Priority
        {
            get { return 0; }
        }

        public Type GetResultType()
        {
            return typeof(InvestigationResult);
        }
    }
}
