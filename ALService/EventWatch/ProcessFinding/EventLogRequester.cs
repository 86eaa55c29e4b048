/*
 * Searches the Security log on result.ClientName for the failed-logon event that matches result's
 * SID near result.TimeGenerated, and copies its ID, record number and strings into result. Entries
 * are scanned from newest to oldest. The scan skips entries newer than the time window and stops
 * at minId or at the first entry older than the window.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.ServiceProcess;

namespace ALService.EventWatch.ProcessFinding
{
    class EventLogRequester : DefaultRequester
    {
        /// <summary>
        /// With the default minId of 0, only a record number of 0 stops the scan by number.
        /// </summary>
        public override void Request(ProcessEventArgs result, uint minId = 0)
        {
            EventLog eventLog;
            int entriesCount;
            try
            {
                eventLog = new EventLog("Security", result.ClientName);
                // Reading Count makes connection failures surface inside this try.
                entriesCount = eventLog.Entries.Count;
                //just to be shure there are no  exceptions thrown
            }
            catch (System.IO.IOException) //The system cannot find the file specified - no Remote Registry 
            {
                //Start the remote registry service on the server...
                var sc = new ServiceController("Remote Registry", result.ClientName);
                // Starts Remote Registry on the client and waits up to ten seconds. Exceptions
                // from the second attempt to open the log propagate.
                sc.Start();
                try
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // ignored - continue
                }
                eventLog = new EventLog("Security", result.ClientName);
                entriesCount = eventLog.Entries.Count;
                //just to be shure there are no  exceptions thrown
            }
            using (var log = eventLog)
            {
                SecurityIdentifier resultSid = result.Sid;
                for (var i = entriesCount - 1; i >= 0; i--)
                {
                    EventLogEntry current;
                    try
                    {
                        current = log.Entries[i];
                    }
                    catch (ArgumentException)
                    {
                        // The log shrank between reading the count and reading this entry. i is
                        // set to the new count so that, after the loop decrement, the scan
                        // restarts at the newest entry; for example, a count of 50 gives i 49.
                        entriesCount = eventLog.Entries.Count;
                        i = entriesCount; //retry
                        continue;
                    }
                    using (var entry = current)
                    {
                        if (EventWatcher.GetRecordNumber(entry) <= minId)
                        {
                            break;
                        }
                        // The entry time is converted to UTC, so result.TimeGenerated is compared
                        // as a UTC time. If Imprecision is two seconds and TimeGenerated is
                        // 10:00:00, the window is 09:59:58 to 10:00:02.
                        var eventTime = entry.TimeGenerated.ToUniversalTime();
                        if (eventTime > result.TimeGenerated + Imprecision)
                        {
                            continue;
                        }
                        if (eventTime < result.TimeGenerated - Imprecision)
                        {
                            break;
                        }
                        if (!EventIdsHelper.IsLogonFailedEvent(entry.InstanceId))
                        {
                            continue;
                        }
                        var logonFailedSid = EventIdsHelper.GetSid(entry.InstanceId, entry.ReplacementStrings);
                        // A missing SID on either side never counts as a match.
                        if (resultSid == null || logonFailedSid == null ||
                            !resultSid.Equals(logonFailedSid))
                        {
                            continue;
                        }
                        // There is no break, so an older matching entry inside the window
                        // overwrites these fields and the oldest match wins.
                        result.FailLogonEventID = entry.InstanceId;
                        result.FailLogonEventNumber = EventWatcher.GetRecordNumber(entry);
                        result.FailLogonInsertionStrings = entry.ReplacementStrings;
                    }
                }
            }
        }
    }
}
