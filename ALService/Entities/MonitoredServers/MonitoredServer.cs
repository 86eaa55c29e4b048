/*
 * Tracks one server's connection and audit-policy state in a shared MonitoredServerState, which
 * the property accessors and OnStateChanged forward to. Init starts two background threads that
 * both receive that State object: one waits for a license, then recreates and runs an event
 * watcher, and the other reads the server's audit policy and maps it to an AuditStates value. Each
 * thread repeats once a minute until State.StopEvent is set. Dispose detaches state handlers,
 * signals the stop event, stops the current watcher and joins both threads. An instance built with
 * isEnabled false never starts threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ALService.EventWatch;
using ALService.Infrastructure;
using ALService.License;
using NetWrixLib;
using NetWrixLib.Audit;
using Microsoft.Win32;
using ALService.Properties;
namespace ALService.Entities.MonitoredServers
{
    public class MonitoredServer : IDisposable
    {
        // ReSharper disable InconsistentNaming
        // ReSharper disable FieldCanBeMadeReadOnly.Local
        private List<Thread> threads = new List<Thread>(2);
        // ReSharper restore FieldCanBeMadeReadOnly.Local
        // ReSharper restore InconsistentNaming

        // ReSharper disable MemberCanBePrivate.Global
        public string Name { get { return State.Name; } set { State.Name = value; } }
        /// <summary>
        /// These accessors hold no data of their own; every read and write goes to State, which the
        /// background loops update too.
        /// </summary>
        public string Domain { get { return State.Domain; } set { State.Domain = value; } }
        public string ConnectionStateError { get { return State.ConnectionStateError; } set { State.ConnectionStateError = value; } }
        public string AuditStateError { get { return State.AuditStateError; } set { State.AuditStateError = value; } }
        public bool IsPDC { get { return State.IsPDC; } set { State.IsPDC = value; } }
        public ManagedObjectTypes Type { get { return State.Type; } set { State.Type = value; } }
        public ConnectionStates ConnectionState { get { return State.ConnectionState; } set { State.ConnectionState = value; } }
        public AuditStates AuditState { get { return State.AuditState; } set { State.AuditState = value; } }
        public MonitoredServerState State { get; private set; }
        // ReSharper restore MemberCanBePrivate.Global
        public event EventHandler<MonitoredServerStateChangedEventArgs> OnStateChanged
        {
            // One handler is attached to both the audit and the connection change events, so a
            // subscriber sees either kind of change through a single event.
            add
            {
                State.OnAuditStateChanged += value;
                State.OnConnectionStateChanged += value;
            }
            remove
            {
                State.OnAuditStateChanged -= value;
                State.OnConnectionStateChanged -= value;
            }
        }
        private readonly bool isEnabled;
        private bool disposed;
        /// <summary>
        /// Skips the check while the connection is in Error, leaving the last audit state in place.
        /// Checking is set before the real result, so listeners see two changes per pass. Any
        /// exception goes to HandleException rather than out to the loop.
        /// </summary>
        private static void RefreshServerAuditState(MonitoredServerState server)
        {
            try
            {
                TraceLog.Instance.TraceDebugInformation("Audit: Connection State = {0}", server.ConnectionState);
                if (server.ConnectionState == ConnectionStates.Error)
                {
                    return;
                }

                server.AuditState = AuditStates.Checking;
                server.AuditState = GetAuditStateOfServer(server.Name);

                TraceLog.Instance.TraceDebugInformation("Audit: Audit State = {0}", server.AuditState);
            }
            catch (Exception ex)
            {
                HandleException(server, ex);
            }
        }

        /// <summary>
        /// Defaults to true when the UseWMI_Audit value is absent (default 1). Any failure,
        /// including the int cast on a value of another type, also yields true after a warning.
        /// </summary>
        private static bool UseWMIAudit
        {
            get
            {
                try
                {
                    var alkey = DB_Utils.GetOrCreateWorkedRegistryKey("Netwrix\\" + Resources.ProductCode, Registry.LocalMachine);
                    var useWmi = (int)alkey.GetValue("UseWMI_Audit", 1);
                    return useWmi != 0;
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, exc);
                    return true;
                }
            }
        }

        /// <summary>
        /// With UseWMI_Audit set to 0, failures are masked: the error text is cleared and the
        /// server is reported Enabled. Otherwise the state becomes Error, and the message is kept
        /// for every exception type except NullReferenceException.
        /// </summary>
        private static void HandleException(MonitoredServerState server, Exception ex)
        {
            if (!UseWMIAudit)
            {
                server.AuditStateError = string.Empty;
                server.AuditState = AuditStates.Enabled;
                return;
            }

            if (ex is NullReferenceException)
            {
                server.AuditStateError = string.Empty;
            }
            else
            {
                server.AuditStateError = ex.Message;
            }
            server.AuditState = AuditStates.Error;
        }

        /// <summary>
        /// The policy handle is opened read-only and released by the using block. Auditing switched
        /// off as a whole gives Disabled. Otherwise the result is ILDisabled unless all three flags
        /// are present, and Enabled when they are.
        /// </summary>
        private static AuditStates GetAuditStateOfServer(string server)
        {
            TraceLog.Instance.TraceDebugInformation(() => "Audit: Getting audit state for " + server);
            using (var pol = new Policy(server, Policy.AccessMask.ReadOnly))
            {
                TraceLog.Instance.TraceDebugInformation("Audit: Policy created");

                try
                {
                    TraceLog.Instance.TraceDebugInformation(() => string.Format("Audit: policy auditing enabled = {0}", pol.AuditingEnabled));

                    if (!pol.AuditingEnabled)
                    {
                        return AuditStates.Disabled;
                    }

                    var status = pol.AuditEventTypeInformation;
                    TraceLog.Instance.TraceDebugInformation("Audit: account logon: {0}, logon: {1}, account management: {2}", status[Policy.AuditEventType.AccountLogon], status[Policy.AuditEventType.Logon], status[Policy.AuditEventType.AccountManagement]);
                    TraceLog.Instance.TraceDebugInformation("Audit: account logon: policy & failure = {0}", status[Policy.AuditEventType.AccountLogon] & Policy.AuditEventOption.Failure);
                    TraceLog.Instance.TraceDebugInformation("Audit: logon: policy & failure = {0}", status[Policy.AuditEventType.Logon] & Policy.AuditEventOption.Failure);
                    TraceLog.Instance.TraceDebugInformation("Audit: account management: policy & success = {0}", status[Policy.AuditEventType.AccountManagement] & Policy.AuditEventOption.Success);
                    // Each test needs only its own bit. For example, AccountLogon set to Success
                    // alone gives Success & Failure = 0, which is not Failure, so the result is
                    // ILDisabled. Extra bits such as Success on Logon do not matter.
                    if ((status[Policy.AuditEventType.AccountLogon] & Policy.AuditEventOption.Failure) != Policy.AuditEventOption.Failure ||
                        (status[Policy.AuditEventType.Logon] & Policy.AuditEventOption.Failure) != Policy.AuditEventOption.Failure ||
                        (status[Policy.AuditEventType.AccountManagement] & Policy.AuditEventOption.Success) != Policy.AuditEventOption.Success)
                    {
                        return AuditStates.ILDisabled;
                    }
                    return AuditStates.Enabled;
                }
                catch (NullReferenceException)
                {
                    // Only null references inside the try become Error here; an exception from the
                    // Policy constructor reaches HandleException instead.
                    return AuditStates.Error;
                }
            }
        }
        /// <summary>
        /// Disabling affects only Init and StopMonitoring; Dispose still clears State's events.
        /// </summary>
        public MonitoredServer(bool isEnabled = true)
        {
            this.isEnabled = isEnabled;
            State = new MonitoredServerState();
        }
        /// <summary>
        /// Takes the same State lock as ConnectionLoop and StopMonitoring. Each call adds another
        /// pair of threads sharing the same State.
        /// </summary>
        public void Init()
        {
            if (!isEnabled) return;

            // ReSharper disable NonReadonlyFieldInGetHashCode
            lock (State)
            // ReSharper restore NonReadonlyFieldInGetHashCode
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "MonitoredServer, Name: {0}, MonitoredServer => [ INIT ]", Name);
                ProgramInfo.Instance.MonitoringRun();
                var t1 = new Thread(ConnectionLoop) { IsBackground = true };
                var t2 = new Thread(AuditUpdatingLoop) { IsBackground = true };
                // Both loops are static and reach the server only through this State object.
                t1.Start(State);
                t2.Start(State);
                threads.AddRange(new[] { t1, t2 });
            }
        }
        /// <summary>
        /// The license wait comes first on every pass. Under the lock, a watcher is recreated only
        /// while the stop event is unset, and any previous watcher is disposed first. A failure
        /// records its message and sets the connection to Error, which also makes the audit loop
        /// skip its refresh until a later pass succeeds.
        /// </summary>
        static void ConnectionLoop(object stateObj)
        {
            var state = (MonitoredServerState)stateObj;
            var stopEvent = state.StopEvent;

            do
            {
                try
                {
                    // Ждем лицензию
                    LicenseManager.Instance.WaitForLicense();
                    // Because this check runs under the lock StopMonitoring holds while it sets
                    // the stop event, a new watcher cannot be created after the stop event is set.
                    lock (stateObj)
                    {
                        if (!stopEvent.WaitOne(0))
                        {
                            // Если сервер не остановлен - пересоздаем слушатель событий (source - сервер)
                            if (state.EventWatcher != null)
                            {
                                state.EventWatcher.Dispose();
                            }
                            state.EventWatcher = DCSpy.Instance.CreateEventWatcher(state);
                        }
                    }

                    // Run is called outside the lock, so StopMonitoring can take the lock and call
                    // Stop while Run is executing.
                    if (state.EventWatcher != null)
                    {
                        state.ConnectionState = ConnectionStates.Connecting;
                        state.EventWatcher.Run();
                    }
                }
                catch (Exception ex)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, "Server: {0}\n{1}", state.Name, ex);
                    state.ConnectionStateError = ex.Message;
                    state.ConnectionState = ConnectionStates.Error;
                    TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "connection state error {0}", state.ConnectionStateError);
                }
            } while (!stopEvent.WaitOne(TimeSpan.FromMinutes(1d)));
        }

        /// <summary>
        /// Refreshes immediately, then once a minute. It does not wait for a license, so audit
        /// state is checked even while the connection loop waits. Exceptions are already handled
        /// inside RefreshServerAuditState.
        /// </summary>
        private static void AuditUpdatingLoop(object stateObj)
        {
            var state = (MonitoredServerState)stateObj;
            TraceLog.Instance.TraceDebugInformation("Audit: Starting loop for {0}", state.Name);
            do
            {
                RefreshServerAuditState(state);
            } while (!state.StopEvent.WaitOne(TimeSpan.FromMinutes(1d)));
        }
        /// <summary>
        /// Setting the stop event ends both loops at their next one-minute wait.
        /// </summary>
        private void StopMonitoring()
        {
            if (!isEnabled) return;

            lock (State)
            {
                State.StopEvent.Set();
                if (State.EventWatcher != null)
                {
                    State.EventWatcher.Stop();
                    ProgramInfo.Instance.MonitoringStopped();
                }
            }
        }



        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Handlers are cleared before stopping, so changes the loops make while winding down reach
        /// no subscriber. Join has no timeout, so this returns only after both threads exit. Errors
        /// are logged, and disposed is set either way, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    State.SetEventsToNull();
                    StopMonitoring();
                    threads.ForEach(thread => thread.Join());
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring,
                                                "Disposing server {0}, error: {1}", 
                                                Name, exc);
                }
                disposed = true;
            }
        }
        /// <summary>
        /// Runs the same steps as Dispose, including joining the threads.
        /// </summary>
        ~MonitoredServer()
        {
            Dispose(false);
        }
    }
}
