using System;
using System.Collections.Generic;
using System.Management;
using ALService.EventWatch.Factory;
using ALService.Infrastructure;
using NetWrixLib.Audit;

namespace ALService.EventWatch.ProcessFinding
{
    /// <summary>
    /// Finds on the client computer the failed logon event (4625 or 529-539) behind a logon
    /// failure seen on a domain controller, and fills reason, logon type and process of the
    /// ProcessEventArgs from it. The args are the same object ILManager stores, so the found
    /// details are saved with it.
    /// </summary>
    internal class ProcessFinder
    {
        #region Private fields -----------------------------------------------
        private readonly IRequester wmiRequester = new WMIRequester();
        private readonly IRequester eventLogRequester = new EventLogRequester();
        #endregion

        #region Properties ---------------------------------------------------
        /// <summary>
        /// Read on every search, so a registry change takes effect with the next event.
        /// </summary>
        private IRequester Requester
        {
            get { return CreatorsFactory.UseWMI ? wmiRequester : eventLogRequester; }
        }
        #endregion

        #region Methods ------------------------------------------------------
        /// <summary>
        /// Events of one client come here one after another (AsyncEventQueue), so the failure
        /// events already matched for that client are skipped through MaxPrevIndex. When no
        /// failure event is found, the client's logon audit is checked and, if it is off, the
        /// processes running on the client are listed instead.
        /// </summary>
        public void GetProcessInfo(ProcessEventArgs args)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.ProcessFinding,
                "Searching logon failure for event {0} from {1} on client {2}",
                args.RecordNumber, args.DCName, args.ClientName);
            try
            {
                uint minId = ILManager.Instance.MaxPrevIndex(args);
                Requester.Request(args, minId);
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
            }

            if (args.FailLogonEventID == 0)
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.ProcessFinding,
                    "No logon failure found on {0} for event {1}", args.ClientName, args.RecordNumber);
                args.IsDomainAuditEnabled = IsLogonAuditEnabled(args.ClientName);
                if (args.IsDomainAuditEnabled == false)
                {
                    args.RunningProcessess = GetRunningProcesses(args.ClientName);
                }
                return;
            }

            // A failure event was found, so logon audit is on at the client.
            args.IsDomainAuditEnabled = true;

            long id = args.FailLogonEventID;
            string[] insStrings = args.FailLogonInsertionStrings;
            args.Reason      = EventIdsHelper.GetReason(id, insStrings);
            args.LogonType   = EventIdsHelper.GetLogonType(id, insStrings);
            args.ProcessID   = EventIdsHelper.GetProcessId(id, insStrings);
            args.ProcessName = EventIdsHelper.GetProcessName(id, insStrings);

            if (args.ProcessID != 0)
            {
                FillCommandLine(args);
            }

            TraceLog.Instance.TraceInformation(TraceSubsystem.ProcessFinding,
                "Logon failure {0} #{1} found on {2}: reason '{3}', logon type '{4}', process {5} '{6}'",
                args.FailLogonEventID, args.FailLogonEventNumber, args.ClientName,
                args.Reason, args.LogonType, args.ProcessID, args.ProcessName);
        }

        private static ManagementScope GetScope(string computer)
        {
            var scope = new ManagementScope($"\\\\{computer}\\root\\cimv2");
            scope.Options.Impersonation = ImpersonationLevel.Impersonate;
            scope.Options.EnablePrivileges = true;
            return scope;
        }

        /// <summary>
        /// Reads the command line of the process from the client; the name is taken from there
        /// too when the event had none (529-539). A process that has ended leaves both as they are.
        /// </summary>
        private static void FillCommandLine(ProcessEventArgs args)
        {
            try
            {
                string query = "SELECT Name, CommandLine FROM Win32_Process WHERE ProcessId = " + args.ProcessID;
                using (var searcher = new ManagementObjectSearcher(GetScope(args.ClientName), new ObjectQuery(query)))
                using (var coll = searcher.Get())
                {
                    foreach (ManagementBaseObject process in coll)
                    {
                        using (process)
                        {
                            args.CommandLine = process["CommandLine"] as string;
                            if (string.IsNullOrEmpty(args.ProcessName))
                            {
                                args.ProcessName = process["Name"] as string;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
            }
        }

        /// <summary>
        /// Failure auditing of the Logon category on the client. Null when the policy cannot be
        /// read, which the investigator treats as enabled.
        /// </summary>
        private static bool? IsLogonAuditEnabled(string computer)
        {
            try
            {
                using (var pol = new Policy(computer, Policy.AccessMask.ReadOnly))
                {
                    if (!pol.AuditingEnabled)
                    {
                        return false;
                    }
                    var status = pol.AuditEventTypeInformation;
                    return (status[Policy.AuditEventType.Logon] & Policy.AuditEventOption.Failure) == Policy.AuditEventOption.Failure;
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
                return null;
            }
        }

        /// <summary>
        /// Names of the processes running on the client; empty when they cannot be read.
        /// </summary>
        private static List<string> GetRunningProcesses(string computer)
        {
            var result = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(GetScope(computer), new ObjectQuery("SELECT Name FROM Win32_Process")))
                using (var coll = searcher.Get())
                {
                    foreach (ManagementBaseObject process in coll)
                    {
                        using (process)
                        {
                            result.Add(process["Name"] as string);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
            }
            return result;
        }
        #endregion
    }
}
