using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;
using EllaVanLib;

namespace ALService.EventWatch
{
    /// <summary>
    /// Base for the security-log watchers: a registry flag and the last recorded event decide where
    /// a catch-up read of the log starts.
    /// </summary>
    internal abstract class DefaultEventWatcher : IEventWatcher, IDisposable
    {
        public abstract void Run();
        public abstract void Stop();
        public abstract void Dispose();
        public int ReadLogHours { get; set; }


        const string readLogField = "readLog";
        public bool ProcessExistingEvents
        {
            get
            {
                try
                {
                    Microsoft.Win32.RegistryKey key = DB_Utils.GetOrCreateWorkedRegistryKey(
                        @"Ellavan\" + Properties.Resources.ProductCode, Microsoft.Win32.Registry.LocalMachine);
                    // A missing "readLog" value counts as 1, so existing events are read unless
                    // the value is set to something else.
                    int value = (int)key.GetValue(readLogField, 1);

                    return value == 1;
                }
                catch (Exception ex)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, ex);

                    // Any failure to open or read the key (including a value that is not an int)
                    // falls back to reading existing events.
                    return true;
                }
            }
        }

        public event EventHandler<DCSpyEventArgs> EventArrived
        {
            add { eventArrived.Event += value; }
            remove { eventArrived.Event -= value; }
        }
        /// <summary>
        /// Subscriptions go through the proxy, so Stop can clear every handler in one call.
        /// </summary>
        protected ThreadSafetyEventProxy<DCSpyEventArgs> eventArrived = new ThreadSafetyEventProxy<DCSpyEventArgs>(true);

        public MonitoredServerState ServerState { get; set; }

        // returns last saved info

        #region work with events info

        protected EventLogRecord GetLastEvent()
        {
            // Two stores keep a last event; the newer one wins, so a read that stops partway still
            // moves the start point forward.
            EventLogRecord ilManagerLastEvent = ILManager.Instance.GetLastEvent(ServerState.Name);
            EventLogRecord readEventsLastEvent = ReadEventsManager.Instance.GetLastEventLogRecord(ServerState.Name);

            // RecordNumber resets to zero after roll over
            if (ilManagerLastEvent.TimeGenerated > readEventsLastEvent.TimeGenerated)
                return ilManagerLastEvent;
            // Time is compared before RecordNumber because record numbers start again from zero
            // after the log rolls over.
            if (readEventsLastEvent.TimeGenerated > ilManagerLastEvent.TimeGenerated)
                return readEventsLastEvent;
            // Only when both times are equal does the larger record number decide.
            if (readEventsLastEvent.RecordNumber > ilManagerLastEvent.RecordNumber)
                return readEventsLastEvent;
            return ilManagerLastEvent;
        }

        protected void EventRecordRead(uint recordNumber, DateTime timeGenerated)
        {
            ReadEventsManager.Instance.AddProcessedEvent(ServerState.Name, recordNumber, timeGenerated);
        }

        #endregion
    }
    #region WMI

    /// <summary>
    /// WMI watcher: one optional catch-up read of the Security log, then a polling loop until Stop.
    /// </summary>
    internal abstract class DefaultManagementEventWatcher : DefaultEventWatcher
    {
        ManualResetEvent evEndLoop = new ManualResetEvent(false);

        public DefaultManagementEventWatcher(MonitoredServerState server)
            : base()
        {
            this.ServerState = server;
        }

        protected abstract void Connect();

        /// <summary>
        /// Wait in milliseconds between queries; 0 means the loop queries back to back until the
        /// end event is set.
        /// </summary>
        protected virtual int LoopTimeout
        {
            get { return 0; }
        }

        private void Loop()
        {
            // Connect runs before the state is set to Ok, so a failed connect leaves the state as
            // it was and the exception reaches Run's caller.
            Connect();
            ServerState.ConnectionState = ConnectionStates.Ok;

            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "DefaultManagmentWatcher - [ START LOOP ]");
            // WaitOne returns true once Stop sets the event, which ends the loop after the current
            // query.
            while (!evEndLoop.WaitOne(LoopTimeout))
            {
                stopwatch.Reset();
                stopwatch.Start();
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "SERVER: {0}; DefaultManagementEventWatcher.ExecuteQuery() entered.", ServerState.Name);

                // Blocks here until a license is available, so no query runs without one.
                License.LicenseManager.Instance.WaitForLicense();

                ExecuteQuery();

                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "SERVER: {0}; DefaultManagementEventWatcher.ExecuteQuery() finished. Elapsed: {1}",
                                                   ServerState.Name, stopwatch.Elapsed);
            }
            
            stopwatch.Stop();

            // The watcher disposes itself when the loop ends, so it cannot be run again
            // afterwards.
            Dispose();
        }

        protected abstract void ExecuteQuery();

        public override void Run()
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "DefaultManagmentWatcher - [ RUN ] ");

            // ReadLog rethrows its errors, so a failed catch-up read stops Run before the loop
            // starts.
            if (ProcessExistingEvents)
            {
                ServerState.ConnectionState = ConnectionStates.ReadingLog;
                ReadLog();
            }

            Loop();
        }

        public override void Stop()
        {
            try
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "DefaultManagmentWatcher - [ STOP ] ");
                // Handlers are detached before the loop is told to end, so a query still running
                // raises nothing more.
                eventArrived.SetEventToNull();
                evEndLoop.Set();
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, ex);
            }
        }

        #region helpers
        

        /// <summary>
        /// Builds one term of the EventCode filter; index 0 has no leading " OR ", so the caller
        /// must join terms in index order starting at 0.
        /// </summary>
        protected string GetFormatedEventIdQueryPart(int evArrIndex, bool withTargetInstance = false)
        {
            var eventCodePropName = withTargetInstance ? "TargetInstance.EventCode" : "EventCode";
            var eventTypePropName = withTargetInstance ? "TargetInstance.EventType" : "EventType";

            var eventId = DCSpy.EvArr[evArrIndex];


            // Codes in EvNtlmLogonFailure match only with EventType 5; other codes match on
            // EventCode alone.
            if (DCSpy.EvNtlmLogonFailure.Contains(eventId))
            {
                if (evArrIndex == 0)
                {
                    return String.Format("({2} = {0} AND {3} = {1})", eventId, 5, eventCodePropName, eventTypePropName);
                }
                return String.Format(" OR ({2} = {0} AND {3} = {1})", eventId, 5, eventCodePropName, eventTypePropName);
            }
            
            if (evArrIndex == 0)
            {
                return String.Format(@"{1} = {0}", DCSpy.EvArr[evArrIndex], eventCodePropName);
            }
            return String.Format(@" OR {1} = {0}", DCSpy.EvArr[evArrIndex], eventCodePropName);
        }

        #endregion helpers


        protected System.Management.ManagementScope CreateDefaultCimv2Scope()
        {
            return new System.Management.ManagementScope
            {
                Path =
                {
                    Server = ServerState.Name,
                    NamespacePath = @"root\cimv2"
                },
                Options =
                {
                    Authentication = System.Management.AuthenticationLevel.Default,
                    Impersonation = System.Management.ImpersonationLevel.Impersonate,
                    EnablePrivileges = true
                }
            };
        }

        #region read log helpers

        /// <summary>
        /// Считывает лог событий в поисках скрытых от мониторинга событий
        /// </summary>
        private void ReadLog()
        {
            var server = ServerState;
            var stopwatch = new System.Diagnostics.Stopwatch();

            try
            {
                stopwatch.Start();
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "SERVER: {0}; Entered DefaultManagementEventWatcher.ReadLog(), stopwatch started",
                                                   ServerState.Name);

                System.Management.ManagementScope managementScope = CreateDefaultCimv2Scope();

                // With ReadLogHours at 24 and now 10:00, only events after 10:00 on the previous
                // day qualify.
                DateTime from = DateTime.Now - TimeSpan.FromHours(ReadLogHours);

                EventLogRecord lastEvent = GetLastEvent();

                TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Reading log information: server name - {0}, fromTime - {1}, last event record number - {2}, last event time - {3}",
                                                   server.Name, from, lastEvent.RecordNumber, lastEvent.TimeGenerated);

                // An empty DCSpy.EvArr leaves "()" in the query, which WMI rejects, and ReadLog
                // then rethrows the error.
                string evIdQueryPart = @"";
                int evArrLen = DCSpy.EvArr.Length;
                if (evArrLen > 0)
                    evIdQueryPart = GetFormatedEventIdQueryPart(0);
                for (int i = 1; i < evArrLen; i++)
                    evIdQueryPart += GetFormatedEventIdQueryPart(i);
                // Both TimeGenerated bounds must hold: events newer than the last recorded one and
                // inside the ReadLogHours window.
                String query = @"SELECT * FROM Win32_NTLogEvent Where LogFile = 'Security' AND ({0}) AND (TimeGenerated > '{1}') AND (TimeGenerated > '{2}') ";
                query = String.Format(query, evIdQueryPart,
                    ProcessFinding.EventIdsHelper.ConvertDateToWmiDate(lastEvent.TimeGenerated),
                    ProcessFinding.EventIdsHelper.ConvertDateToWmiDate(@from));

                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "SERVER: {0}; Before requesting. Elapsed: {1}", ServerState.Name, stopwatch.Elapsed);
                List<System.Management.ManagementBaseObject> collection;
                using (System.Management.ManagementObjectSearcher managementObjectSearcher = new System.Management.ManagementObjectSearcher(managementScope, new System.Management.ObjectQuery(query)))
                using (System.Management.ManagementObjectCollection objects = managementObjectSearcher.Get())
                    collection = objects.OfType<System.Management.ManagementBaseObject>().ToList();
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "SERVER: {0}; After requesting. Elapsed: {1}", ServerState.Name, stopwatch.Elapsed);

                TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Name {0}, results count {1}", server.Name, collection.Count);
                foreach (System.Management.ManagementBaseObject mngObj in collection)
                {
                    using (System.Management.ManagementBaseObject obj = mngObj)
                    {
                        var args = new DCSpyEventArgs(mngObj, server.Name);
                        // The event is recorded as processed before handlers run, so a handler
                        // that throws does not cause it to be read again.
                        EventRecordRead(args.RecordNumber, args.TimeGenerated);
                        // Handlers get a second args object built from the same WMI object,
                        // separate from the one used for recording.
                        eventArrived.RaiseEvent(this, new DCSpyEventArgs(mngObj, server.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, "Reading log WMI watcher. {0}:\n{1}", server.Name, ex);
                throw;
            }
            finally
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler,
                    "SERVER: {0}; DefaultManagementEventWatcher.ReadLog() finished. Elapsed: {1} ",
                    ServerState.Name, stopwatch.Elapsed);
                stopwatch.Stop();
            }
        }

        #endregion
    }


    #endregion
}
