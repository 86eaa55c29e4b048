/*
 * Polls a Windows event log, on the local machine or on ServerState.Name, and raises eventArrived
 * for each new entry that ShouldProcess accepts. Run opens the log, can first read existing
 * entries back with ReadLog, and then makes a pass about once a second. Each pass walks from the
 * newest entry down to lastProcessedRecordNumber and collects matches into a linked list, so they
 * are raised oldest first. That record number is the watermark shared by ReadLog, Run and
 * ReadEventsFromUpToDown. Run stops when Stop signals stopWatch or RealtimeMonitoring is false,
 * and the log is disposed on every exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using ALService.Infrastructure;
using ALService.License;
using EllaVanLib;

namespace ALService.EventWatch
{
    class EventWatcher : DefaultEventWatcher
    {
        /// <summary>
        /// The lock lets RealtimeMonitoring be read by Run's loop and set from another thread.
        /// </summary>
        private readonly object csRealtimeMonitoring = new object();
        private bool realtimeMonitoring;
        /// <summary>
        /// Run checks this only after a pass. Because the loop is a do-while, a false value still
        /// allows exactly one pass.
        /// </summary>
        public bool RealtimeMonitoring
        {
            get
            {
                lock (csRealtimeMonitoring)
                {
                    return realtimeMonitoring;
                }
            }
            set
            {
                lock (csRealtimeMonitoring)
                {
                    realtimeMonitoring = value;
                }
            }
        }
        
        [DllImport("Advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr OpenBackupEventLog( string lpUNCServerName, string lpFileName );
        
        /// <summary>
        /// Record number of the newest entry already handled. A pass raises only entries numbered
        /// above it. ReadLog and Run set it at start, each completed pass moves it to that pass's
        /// newest entry, and ReadEventsFromUpToDown can raise it.
        /// </summary>
        private uint lastProcessedRecordNumber;

        /// <summary>
        /// Reads the handleOutOfRange value under HKLM for the product. A missing value defaults to
        /// 1, which means true. Any failure, including a value that is not an int, logs a warning
        /// and also returns true. Recovery is therefore turned off only by a stored integer other
        /// than 1.
        /// </summary>
        private bool HandleOutOfRange
        {
            get
            {
                try
                {
                    const string valueName = "handleOutOfRange";

                    var key = DB_Utils.GetOrCreateWorkedRegistryKey(@"Ellavan\" + Properties.Resources.ProductCode, Microsoft.Win32.Registry.LocalMachine);

                    var value = (int) key.GetValue(valueName, 1);
                    return value == 1;
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, e);
                    return true;
                }
            }
        }

        private EventLog el;
        public string LogName { get; set; }
        public HashSet<long> MonitoredEventIDs { get; private set; }

        /// <summary>
        /// Stop sets this event, and the wait in Run then returns at once instead of sleeping the
        /// full second.
        /// </summary>
        private readonly ManualResetEvent stopWatch = new ManualResetEvent(false);

        /// <summary>
        /// Callers dispose the entry right after this returns, so only the values copied into
        /// DCSpyEventArgs reach handlers.
        /// </summary>
        public void RaiseOnEventArrived(EventLogEntry entry)
        {
            this.eventArrived.RaiseEvent(this,
                new DCSpyEventArgs(entry.InstanceId, GetRecordNumber(entry), entry.TimeWritten, entry.TimeGenerated, entry.ReplacementStrings, entry.MachineName, ServerState.Name));
        }

        /// <summary>
        /// The entry's Index serves as the record number that every watermark comparison here and
        /// in EventLogRequester uses.
        /// </summary>
        public static uint GetRecordNumber(EventLogEntry entry)
        {
            return (uint)entry.Index;
        }

        /// <summary>
        /// By default ReadLog reaches back only to local midnight today. The hours constructor
        /// replaces this value; for example, 24 means entries from the last day.
        /// </summary>
        private readonly DateTime readLogFrom = DateTime.Now.Date;
        
        public EventWatcher(int readLogHours)
            : this()
        {
            readLogFrom = DateTime.Now - TimeSpan.FromHours(readLogHours);
        }

        public EventWatcher()
        {
            MonitoredEventIDs = new HashSet<long>();
        }

        /// <summary>
        /// Accepts IDs in DCSpy.EvArr. An ID that is also in EvNtlmLogonFailure is dropped when the
        /// entry is a success audit.
        /// </summary>
        private bool ShouldProcess(EventLogEntry entry)
        {
            return 
                DCSpy.EvArr.Contains(entry.InstanceId) 
                && (!DCSpy.EvNtlmLogonFailure.Contains(entry.InstanceId) || entry.EntryType != EventLogEntryType.SuccessAudit);
        }
        
        /// <summary>
        /// Reads existing entries from newest to oldest until it reaches the last event
        /// GetLastEvent returns or an entry older than readLogFrom. If the license check fails, it
        /// only traces and returns. It sets the watermark to the newest record first, so Run's
        /// polling continues after everything this method handles.
        /// </summary>
        private void ReadLog()
        {
            var sw = new Stopwatch();
            sw.Start();

            TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler,
                "SERVER: {0}; Entered EventWatcher.ReadLog(), stopwatch started",
                new object[] { ServerState.Name });

            if (!LicenseManager.Instance.GetLicenseInfo().IsLicenseOk)
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler,
                    "SERVER: {0}; Finished EventWatcher.ReadLog(), stopwatch: {1}",
                    new object[] { ServerState.Name, sw.Elapsed });
                sw.Stop();
                return;
            }

            var list = new LinkedList<EventLogEntry>();

            ServerState.ConnectionState = ConnectionStates.ReadingLog;
            try
            {
                // The stop point is matched by both record number and time, as checked below.
                var stopPoint = GetLastEvent();
                var entries = el.Entries;
                var index = entries.Count - 1;
                // An empty log has no last record to start from.
                if (index >= 0)
                using (var entry = entries[index])
                {
                    lastProcessedRecordNumber = GetRecordNumber(entry);
                }
                for (var i = index; i >= 0; i--)
                {
                    var entry = entries[i];
                    // Times are compared in UTC, and a difference of up to one second in either
                    // direction counts as the same event. For example, a stop point at 10:00:00.4
                    // and an entry with the same number at 10:00:01.2 differ by 0.8 s, so the scan
                    // stops. An equal number with times five seconds apart does not stop it.
                    var span = entry.TimeGenerated.ToUniversalTime() - stopPoint.TimeGenerated.ToUniversalTime();
                    bool greaterThenEpsilon = (span > TimeSpan.FromSeconds(1) || span < TimeSpan.FromSeconds(-1));
                    if (GetRecordNumber(entry) == stopPoint.RecordNumber && !greaterThenEpsilon
                        || entry.TimeGenerated < readLogFrom)
                    {
                        entry.Dispose();
                        break;
                    }
                    // AddFirst while walking backwards leaves the list in chronological order.
                    if (ShouldProcess(entry))
                        list.AddFirst(entry);
                    else
                        entry.Dispose();
                }
            }
            catch (Exception)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring,
                    "EventWatcher: Reading Log Exception. Server: {0} Log: {1}, throwing...", new object[] { ServerState, LogName });
                // Entries collected so far are never raised, so they are disposed before the
                // exception propagates.
                list.ToList().ForEach(x => x.Dispose());
                throw;
            }
            if (list.Count != 0)
            {
                // calcEv counts collected entries whose InstanceId is in the given array; it only
                // feeds the trace line.
                Func<long[], int> calcEv = (arr) => list.Where(x => arr.Contains(x.InstanceId)).Count();

                TraceLog.Instance.TraceInformation(TraceSubsystem.Extended,
                    "EventWatcher reading log: total: {3}, unlock events: {0}, failure events: {1}, locked events: {2}",
                    calcEv(DCSpy.EvAccUnlocked), calcEv(DCSpy.EvLogonFailure), calcEv(DCSpy.EvAccLockout), list.Count);
            }
            // Each entry is raised oldest first and disposed right after its event.
            foreach (var entry in list)
            {
                RaiseOnEventArrived(entry);
                entry.Dispose();
            }

            TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler,
                "SERVER: {0}; Finished EventWatcher.ReadLog(), stopwatch: {1}",
                new object[] { ServerState.Name, sw.Elapsed });
            sw.Stop();
        }

        /// <summary>
        /// Recovery scan that Run uses after an ArgumentException. It appends to the list Run
        /// already started, walking down from lastIndex, capped to the current count. It stops at
        /// the first record numbered at or below localMax, which is the larger of the watermark and
        /// the last number Run read successfully.
        /// </summary>
        private void ReadEventsFromUpToDown(LinkedList<EventLogEntry> list, int lastIndex, uint lastRecordNumberBeforeException)
        {
            var retry = false;

            var localMax = Math.Max(lastProcessedRecordNumber, lastRecordNumberBeforeException);

            do
            {
                retry = false;
                try
                {
                    var entries = el.Entries;
                    var index = Math.Min(entries.Count - 1, lastIndex);
                    // A start index of 0 is taken to mean starting again from the newest entry.
                    if (index == 0)
                    {
                        index = entries.Count - 1;
                    }
                    for (var i = index; i > 0; i--)
                    {
                        var entry = entries[i];
                        var recordNumber = GetRecordNumber(entry);
                        // Only the first entry read in a pass can raise the watermark, and only
                        // upward.
                        if (i == index && recordNumber > lastProcessedRecordNumber)
                        {
                            lastProcessedRecordNumber = recordNumber;
                        }

                        // Records progress so that a retry resumes at the entry where the last
                        // attempt failed.
                        lastIndex = i;
                        if (recordNumber <= localMax)
                        {
                            entry.Dispose();
                            break;
                        }
                        if (ShouldProcess(entry))
                            list.AddFirst(entry);
                        else
                            entry.Dispose();
                    }
                }
                catch (InvalidOperationException)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended, "EventWatcher {0}: still corrupted");
                    // An InvalidOperationException reopens the log before retrying. An
                    // ArgumentException retries on the same instance. The do-while repeats until a
                    // pass finishes without either exception.
                    CreateEventLogInstance();
                    retry = true;
                }
                catch (ArgumentException)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended, "EventWatcher {0}: still out of index", new object[] { ServerState.Name });
                    retry = true;
                }
                catch (Exception)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended,
                        "EventWatcher: Reading Log U2D Exception. Server: {0} Log: {1}, throwing...",
                        new object[] {ServerState, LogName});
                    // Any other exception disposes every collected entry, including those Run
                    // added, and propagates.
                    list.ToList().ForEach(x => x.Dispose());
                    throw;
                }
            } while (retry);
        }

        /// <summary>
        /// Opens the log: locally when there is no ServerState, with the default EventLog when
        /// LogName is also null, and otherwise LogName on the server. Reading Entries.Count makes
        /// connection errors surface inside this try. On an IOException it starts Remote Registry
        /// on the target, with "." meaning local, waits up to ten seconds while ignoring a timeout,
        /// and opens the log again. That second attempt skips the Count probe, so a repeated
        /// failure shows up at the first read.
        /// </summary>
        private void CreateEventLogInstance()
        {
            try
            {
                if (ServerState == null)
                {
                    if (LogName == null)
                        el = new EventLog();
                    else
                        el = new EventLog(LogName);
                }
                else
                {
                    el = new EventLog(LogName, ServerState.Name);
                }
                // ReSharper disable once UnusedVariable
                var entriesCount = el.Entries.Count; //just to make sure exceptions to be fired in the right place
            }
            catch (System.IO.IOException ioe) //The system cannot find the file specified - no Remote Registry 
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended, "Event watcher IO exception: {0}", new object[] {ioe.ToString()});
                //Start the remote registry service on the server...
                var sc = new ServiceController("Remote Registry", ServerState == null ? "." : ServerState.Name);
                sc.Start();
                try
                {
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                }
                catch (System.ServiceProcess.TimeoutException)
                {
                    // ignored - continue
                }
                if (ServerState == null)
                {
                    if (LogName == null)
                        el = new EventLog();
                    else
                        el = new EventLog(LogName);
                }
                else
                {
                    el = new EventLog(LogName, ServerState.Name);
                }
            }
        }

        public override void Run()
        {
            CreateEventLogInstance();
            try
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "EventWatcher - [ RUN ]");
                // Without back-reading, the watermark is set to the newest existing record, so
                // only entries written later are raised.
                if (ProcessExistingEvents)
                {
                    ReadLog();
                }
                else
                {
                    using (var entry = el.Entries[el.Entries.Count - 1])
                    {
                        lastProcessedRecordNumber = GetRecordNumber(entry);
                    }
                }

                ServerState.ConnectionState = ConnectionStates.Ok;

                uint lastRecordNumberBeforeException = 0;

                var sw = new Stopwatch();
                // Passes repeat while the one-second wait on stopWatch times out and
                // RealtimeMonitoring stays true.
                do
                {
                    sw.Reset();
                    sw.Start();
                    var list = new LinkedList<EventLogEntry>();
                    LicenseManager.Instance.WaitForLicense();
                    var entries = el.Entries;
                    var lastIndex = entries.Count - 1;
                    var index = lastIndex;
                    try
                    {
                        // The newest entry at the start of the pass becomes the new watermark
                        // after the scan. Entries written during the scan have higher numbers, so
                        // the next pass picks them up.
                        using (var entry = entries[lastIndex])
                        {
                            index = lastIndex;
                            for (; index >= 0; index--)
                            {
                                var element = entries[index];
                                // Stored before the comparison so that, if a later read throws,
                                // ReadEventsFromUpToDown knows the last record actually reached.
                                lastRecordNumberBeforeException = GetRecordNumber(element);
                                // The first record already handled ends the scan.
                                if (GetRecordNumber(element) <= lastProcessedRecordNumber)
                                {
                                    element.Dispose();
                                    break;
                                }
                                if (ShouldProcess(element))
                                {
                                    // Each matching entry waits on LicenseManager again before it
                                    // is queued.
                                    LicenseManager.Instance.WaitForLicense();
                                    list.AddFirst(element);
                                }
                                else
                                    element.Dispose();
                            }
                            // This line is skipped when either exception below is caught. In the
                            // InvalidOperationException case the watermark stays where it was for
                            // this pass.
                            lastProcessedRecordNumber = GetRecordNumber(entry);
                            EventRecordRead(GetRecordNumber(entry), entry.TimeGenerated);
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // Rethrows unless HandleOutOfRange allows recovery. Otherwise it reopens
                        // the log, and entries already collected this pass are still raised below.
                        if (!HandleOutOfRange)
                            throw;
                        TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended,
                            "EventWatcher: server {0} - recreating EL instance...", new object[] { ServerState.Name });//this behavior is not determined in documentaion. Recreating log helps now.
                        CreateEventLogInstance();
                    }
                    catch (ArgumentException)
                    {
                        // Rethrows unless recovery is allowed. Otherwise the scan continues from
                        // the index that failed, adding to the same list.
                        if (!HandleOutOfRange)
                            throw;
                        TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended,
                            "EventWatcher: server {0} - realtime monitoring - out of range, reading log...",
                            new object[] { ServerState.Name });

                        ReadEventsFromUpToDown(list, index, lastRecordNumberBeforeException);
                        TraceLog.Instance.TraceWarning(TraceSubsystem.MonitoringExtended,
                            "EventWatcher: server {0} - reading from up to down is finished", new object[] { ServerState.Name });
                    }
                    if (list.Count != 0)
                    {
                        Func<long[], int> calcEv = (arr) => list.Count(x => arr.Contains(x.InstanceId));

                        TraceLog.Instance.TraceInformation(TraceSubsystem.Extended,
                            "EventWatcher: total: {3}, unlock events: {0}, failure events: {1}, locked events: {2}",
                            calcEv(DCSpy.EvAccUnlocked), calcEv(DCSpy.EvLogonFailure), calcEv(DCSpy.EvAccLockout), list.Count);
                    }
                    // Raised oldest first, with each entry disposed after its event.
                    foreach (var entry in list)
                    {
                        RaiseOnEventArrived(entry);
                        entry.Dispose();
                    }

                    TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler,
                        "SERVER: {0}; EventWatcher.Run() tick. Elapsed: {1}",
                        new object[] {ServerState.Name, sw.Elapsed});
                    sw.Stop();
                }
                while (!stopWatch.WaitOne(1000) && RealtimeMonitoring);
            }
            finally
            {
                // The log is disposed on normal exit and on any exception, and the exception still
                // propagates.
                el.Dispose();
            }
        }
        /// <summary>
        /// Only signals stopWatch; Run exits after finishing its current pass.
        /// </summary>
        public override void Stop()
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "EventWatcher - [ STOP ]");
            stopWatch.Set();
        }

        /// <summary>
        /// Clears eventArrived before signalling Stop.
        /// </summary>
        public override void Dispose()
        {
            eventArrived.SetEventToNull();
            Stop();
        }
    }
}
