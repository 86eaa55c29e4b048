using System;
using System.Linq;
using ALService.EventWatch;
using ALService.Examination;
using ALService.Examination.Results;
using ALService.EventWatch.ProcessFinding;
using System.Security.Principal;
using System.Collections.Generic;

namespace LogonInvestigator
{
    class LogonInvestigator : DefaultInvestigator<InvestigationResult>
    {

        protected override string TaskDescription
        {
            get
            {
                return Strings.TaskDescription;
            }
        }

        private readonly ILFacade ilFacade = new ILFacade();

        /// <summary>
        /// Sorts the logons newest first, always keeps the newest one, then keeps older ones only
        /// while each is within maxTimeDif of the one kept before it; a maxCount of zero means no
        /// cap. With 6 hours and logons at 12:00, 10:00 and 02:00, the 10:00 one is kept (2h gap)
        /// and the walk stops at 02:00 (8h gap).
        /// </summary>
        private static IEnumerable<DCSpyEventArgs> LastLogons(IEnumerable<DCSpyEventArgs> all, TimeSpan maxTimeDif, int maxCount = 0)
        {
            
            // Empty input is returned as it is, because First() would throw on it.
            if (all.Count() == 0)
                return all;
            var res = new List<DCSpyEventArgs>();
            all = from x in all orderby x.TimeGenerated descending select x;
            var first = all.First();
            var prevTime = first.TimeGenerated;
            res.Add(first);
            // TakeWhile's index starts at 0 after Skip(1), so i < maxCount - 1 caps the result at
            // maxCount entries, counting the newest one.
            res.AddRange(all.Skip(1).TakeWhile((x, i) =>
                {
                    var keep = maxTimeDif >= prevTime - x.TimeGenerated && (i < maxCount - 1 || maxCount == 0);
                    prevTime = x.TimeGenerated;
                    return keep;
                }));
            return res;
        }

        public override InvestigationResult ControlledInvestigate(InvestigationResult result, SecurityIdentifier sid, string computerName, SecurityIdentifier caller)
        {
            var il = ilFacade.Logons(sid.Value);
            var lastLogons = LastLogons(il, TimeSpan.FromHours(6), 0);
            // With no logons the result finishes with no child actions.
            if (il.Count() == 0)
                return result.FinishedSuccessfull();

            // The count shown is the number of logons kept by LastLogons, not the total returned
            // by Logons.
            var comment = string.Format(Strings.ILTotal, lastLogons.Count());
            result.DoChildAction((x) => ExamineLogons(x, lastLogons), comment);

            return result.FinishedSuccessfull();
        }

        private static void ExamineLogons(InvestigationResult result, IEnumerable<DCSpyEventArgs> lastLogons)
        {
            // Each kept logon gets its own child action, and canContinue lets the others run if
            // one fails.
            lastLogons.ToList().ForEach(l =>
                result.DoChildAction(x => ExamineLogon(x, l), LogonToString(l), canContinue: true));
        }

        private static void ExamineLogon(InvestigationResult invLogon, DCSpyEventArgs ea)
        {
            // Only process events carry the details below; any other event type gets no children.
            var processEA = ea as ProcessEventArgs;
            if (processEA == null)
                return;

            Action<string, string> EnterDataCond = (str, formatStr) =>
                {
                    if (!string.IsNullOrEmpty(str))
                        invLogon.DoChildAction(string.Format(formatStr, str), _canContinue: true);
                };

            // A null audit flag counts as enabled, so the process list appears only when the flag
            // is explicitly false.
            if (!(processEA.IsDomainAuditEnabled ?? true))
            {
                invLogon.DoChildAction(Strings.AuditDisabled, _canContinue: true);
                if (processEA.RunningProcessess.Count != 0)
                    invLogon.DoChildAction(Strings.ProcessList, _canContinue: true);
                processEA.RunningProcessess.ForEach(x => invLogon.DoChildAction(x, _canContinue: true));
            }
            EnterDataCond(processEA.Reason, Strings.Reason);
            EnterDataCond(processEA.LogonType, Strings.LogonType);
            EnterDataCond(processEA.ProcessName, Strings.ProcessName);
            EnterDataCond(processEA.CommandLine, Strings.CommandLine);
        }

        private static string LogonToString(DCSpyEventArgs args)
        {
            // Backslashes are trimmed and then added back as a leading "\\"; an empty client name
            // adds nothing.
            var client = string.IsNullOrEmpty(args.ClientName) ? "" : string.Format(" (\\\\{0})", args.ClientName.Trim('\\'));
            return string.Format(Strings.Logon, args.ClientIP, client, InvestigationResult.GetDateTimeFormat(args.TimeGenerated));
        }

        public override int Priority
        {
            get { return -20; }
        }

    }
}
