/*
 * Polls a monitored server's Security log through a WMI query instead of an event subscription,
 * and hands the base class 10000 as its loop timeout. ExecuteQuery selects Win32_NTLogEvent
 * records for the ids in DCSpy.EvArr, taking those newer than the later of two cut-offs:
 * ReadLogHours ago, or two seconds before the last recorded event. It turns each record into
 * DCSpyEventArgs sorted by record number, records the position through EventRecordRead, and raises
 * eventArrived. Connect, and ExecuteQuery before each query, also read the log's newest entry
 * through EventLog and record it when its id is not watched. Failures are traced with the server
 * name and rethrown.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using ALService.EventWatch.ProcessFinding;
using ALService.Infrastructure;

namespace ALService.EventWatch
{
    internal class QueryManagementEventWatcher : DefaultManagementEventWatcher
    {
        public QueryManagementEventWatcher(MonitoredServerState server)
            : base(server)
        {
        }

        /// <summary>
        /// An ArgumentException from reading the newest entry is swallowed and the read is retried
        /// at once with no delay or limit. Only other exceptions leave the loop.
        /// </summary>
        private EventLogEntry GetLastEventInEventLog()
        {
            EventLogEntry last;
            using (EventLog securityLog = new EventLog("Security", ServerState.Name))
            {
                while (true)
                {
                    try
                    {
                        last = securityLog.Entries[securityLog.Entries.Count - 1];
                        break;
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return last;
        }

        /// <summary>
        /// Records the newest entry's index and time as the current position unless its id is one
        /// the query watches. Watched events are left for ExecuteQuery to report with their data.
        /// </summary>
        private void ReadLastEvent()
        {
            try
            {
                using (var lastEntry = GetLastEventInEventLog())
                {
                    if (DCSpy.EvArr.Contains(lastEntry.InstanceId))
                    {
                        return;
                    }
                    EventRecordRead((uint)lastEntry.Index, lastEntry.TimeGenerated);
                }
            }
            catch(Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended, ex);
            }
        }

        /// <summary>
        /// Only reads the current last event. Failures are traced as errors with the server name
        /// and rethrown to the caller.
        /// </summary>
        protected override void Connect()
        {
            try
            {
                ReadLastEvent();
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, "Connecting via query WMI watcher. {0}:\n{1}", ServerState.Name, ex);
                throw;
            }
        }

        protected override int LoopTimeout
        {
            get { return 10000; }
        }

        protected override void ExecuteQuery()
        {
            // Captured once so the trace messages and every event built below name the same
            // server.
            MonitoredServerState currentServer = ServerState;
            try
            {
                var scope = CreateDefaultCimv2Scope();
                var fromTime = DateTime.Now - TimeSpan.FromHours(ReadLogHours);
                var lastEvent = GetLastEvent();

                TraceLog.Instance.TraceInformation(TraceSubsystem.Extended,
                    "Inquiring events: server name - {0}, last event record number - {1}, last event time - {2}", currentServer.Name, lastEvent.RecordNumber, lastEvent.TimeGenerated);

                // Concatenates one part per entry of DCSpy.EvArr. How the parts are joined is up
                // to GetFormatedEventIdQueryPart, which receives each index.
                string eventIdsQuery = "";
                var evArr = DCSpy.EvArr;
                var max = evArr.Length;
                if (max > 0)
                {
                    eventIdsQuery = GetFormatedEventIdQueryPart(0);
                }
                for (int i = 1; i < max; i++)
                {
                    eventIdsQuery += GetFormatedEventIdQueryPart(i);
                }

                // The window starts at whichever is later: ReadLogHours before now, or two seconds
                // before the last recorded event. For example, with 24 hours and a last event 5
                // minutes ago, the start is 5 minutes 2 seconds ago, so only recent records are
                // fetched again.
                var minTimeGeneratedInEventLog = lastEvent.TimeGenerated.Subtract(TimeSpan.FromSeconds(2));

                fromTime = fromTime > minTimeGeneratedInEventLog ? fromTime : minTimeGeneratedInEventLog;

                string select = "SELECT * FROM Win32_NTLogEvent Where LogFile='Security' AND ({0}) AND (TimeGenerated > '{1}')";

                // ConvertDateToWmiDate writes local time with its offset and zero fractional
                // seconds, so the cut falls on whole seconds.
                string query = string.Format(select, eventIdsQuery, fromTime.ConvertDateToWmiDate());

                // Records the log's newest entry again before querying, as Connect does.
                ReadLastEvent();
                using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery(query)))
                using (var eventObjs = searcher.Get())
                {
                    var coll = eventObjs.OfType<ManagementBaseObject>();

                    // Each WMI object is disposed as soon as it becomes a DCSpyEventArgs. ToList
                    // forces this now, while the result collection is still open.
                    var evs = coll.Select(res =>
                    {
                        using(res)
                            return new DCSpyEventArgs(res, currentServer.Name);
                    }).OrderBy(x => x.RecordNumber).ToList();

                    TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Name {0}, results count {1}", currentServer.Name, evs.Count);
                    foreach (DCSpyEventArgs e in evs)                   
                    {
                        // The position is recorded before each event is raised.
                        EventRecordRead(e.RecordNumber, e.TimeGenerated); 
                        eventArrived.RaiseEvent(this, e);
                    }                    
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, "Reading log WMI watcher. {0}:\n{1}", currentServer.Name, ex);
                throw;
            }
        }


        /// <summary>
        /// Holds nothing of its own to release, since the searcher, results and log handle are
        /// disposed within each call.
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
