/*
 * Looks up the logon failure behind a ProcessEventArgs by querying the client machine's Security
 * event log over WMI. The query is limited to a time window around the event and to records above
 * a record number. Each returned record is wrapped in an EventInfo, and records whose SID matches
 * the event's SID are kept. The earliest match is written back into the same ProcessEventArgs, so
 * the caller reads its outcome from the argument rather than from a return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using ALService.Infrastructure;

namespace ALService.EventWatch.ProcessFinding
{
    class WMIRequester: DefaultRequester
    {
        private class EventInfo
        {
            public string[] ReplacementStrings { get; set; }
            public uint RecordNumber { get; set; }
            public int EventID { get; set; }
            public System.Security.Principal.SecurityIdentifier Sid { get; set; }

            /// <summary>
            /// The Sid comes from EventIdsHelper.GetSid, which uses the event ID and the insertion
            /// strings.
            /// </summary>
            public EventInfo(ManagementBaseObject obj)
            {
                try
                {
                    EventID = Convert.ToInt32(obj.Properties["EventCode"].Value);
                    // This is an unboxing cast, so a RecordNumber that is not a uint throws and
                    // the catch below resets every field.
                    RecordNumber = (uint)obj.Properties["RecordNumber"].Value;
                    ReplacementStrings = obj.Properties["InsertionStrings"].Value as string[];
                    Sid = EventIdsHelper.GetSid(EventID, ReplacementStrings);
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, exc);
                    // An event that cannot be read gets a null Sid, so the Sid filter in Request
                    // drops it.
                    EventID = 0;
                    RecordNumber = 0;
                    ReplacementStrings = null;
                    Sid = null;
                }
            }
        }
        /// <summary>
        /// This is lazy: each record becomes an EventInfo only as it is enumerated.
        /// </summary>
        private IEnumerable<EventInfo> GetObjects(ManagementObjectCollection collection)
        {
            foreach (ManagementBaseObject obj in collection)
            {
                // Each WMI object is disposed once the caller moves to the next item.
                using (obj)
                {
                    yield return new EventInfo(obj);
                }
            }
        }

        public override void Request(ProcessEventArgs result, uint minId = 0)
        {
            // The scope targets root\cimv2 on the client machine with impersonation, and allows
            // five minutes per connection.
            var scope = new ManagementScope();
            scope.Path.Server = result.ClientName;
            scope.Path.Path = $"\\\\{result.ClientName}\\root\\cimv2";
            scope.Path.NamespacePath = "root\\cimv2";
            scope.Options.Authentication = AuthenticationLevel.Default;
            scope.Options.Impersonation = ImpersonationLevel.Impersonate;
            scope.Options.EnablePrivileges = true;
            scope.Options.Timeout = TimeSpan.FromMinutes(5);

            // The search window is TimeGenerated plus or minus Imprecision, to allow for clock
            // differences between machines.
            DateTime start = result.TimeGenerated - Imprecision;
            DateTime end = result.TimeGenerated + Imprecision;

            //query logon failures or LockedOut
            string eventsCondition = "( (EventCode > 528 AND EventCode < 540 AND NOT( EventCode = 538) ) OR EventCode = 4625 )";

            // minId keeps only records newer than that number.
            string query = "SELECT * FROM Win32_NTLogEvent Where LogFile = 'Security' AND RecordNumber > " +
                               minId + " AND " + eventsCondition +
                               " AND TimeGenerated > '" + EventIdsHelper.ConvertDateToWmiDate(start) +
                               "' AND TimeGenerated < '" + EventIdsHelper.ConvertDateToWmiDate(end) + "'";

            EnumerationOptions enumerationOptions = new EnumerationOptions
            {
                ReturnImmediately = true,
                Timeout = TimeSpan.FromMinutes(5)
            };

            // A five minute enumeration timeout is set in addition to the connection timeout.
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query), enumerationOptions))
            using (var coll = searcher.Get())
            {
                // ToList reads and disposes every record while the searcher and collection are
                // still open.
                var infos = GetObjects(coll).ToList();
                // Both SIDs must be non-null, so unreadable records and events without a SID never
                // match.
                var relevantEvents = infos
                    .Where(x => result.Sid != null && x.Sid != null && result.Sid.Equals(x.Sid))
                    .ToList();

                // With no match, result keeps its earlier FailLogon values.
                if (relevantEvents.Count == 0)
                    return;

                // The earliest matching record is taken as the logon failure behind this event.
                uint minNumber = relevantEvents.Min(x => x.RecordNumber);

                // For example, matches numbered 812 and 805 give 805.
                var earliest = relevantEvents.First(x => x.RecordNumber == minNumber);
                result.FailLogonEventID = earliest.EventID;
                result.FailLogonEventNumber = earliest.RecordNumber;
                result.FailLogonInsertionStrings = earliest.ReplacementStrings;
            }
        }
    }
}
