/*
 * Holds the connection and audit state of one monitored server, plus descriptive data and the
 * event watcher and stop signal used to run it. Every assignment to either state property raises
 * the matching change event through a ThreadSafetyEventProxy, even when the value is unchanged.
 * Subscribers attach through the custom event accessors and can all be dropped at once with
 * SetEventsToNull.
 */
using System;
using System.Runtime.Serialization;
using System.Threading;

namespace ALService.EventWatch
{
    public class MonitoredServerState
    {
        private ConnectionStates connectionState;
        private AuditStates auditState;

        private readonly ThreadSafetyEventProxy<Entities.MonitoredServers.MonitoredServerStateChangedEventArgs>
            onConnectionStateChanged = new ThreadSafetyEventProxy<Entities.MonitoredServers.MonitoredServerStateChangedEventArgs>(true);

        private readonly ThreadSafetyEventProxy<Entities.MonitoredServers.MonitoredServerStateChangedEventArgs>
            onAuditStateChanged = new ThreadSafetyEventProxy<Entities.MonitoredServers.MonitoredServerStateChangedEventArgs>(true);


        /// <summary>
        /// The initial states are assigned through the properties, so change events are raised, but
        /// no handler can be attached yet. The stop event starts unsignaled.
        /// </summary>
        public MonitoredServerState()
        {
            ConnectionState = ConnectionStates.Initializing;
            AuditState = AuditStates.Unknown;
            StopEvent = new ManualResetEvent(false);
        }


        #region Public properties --------------------------------------------
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public string ConnectionStateError { get; set; }

        [DataMember]
        public string AuditStateError { get; set; }

        [DataMember]
        public bool IsPDC { get; set; }

        [DataMember]
        public ManagedObjectTypes Type { get; set; }
        #endregion
        #region Public events ------------------------------------------------

        /// <summary>
        /// The field is updated before the event is raised, so handlers that read ConnectionState
        /// see the new value.
        /// </summary>
        [DataMember]
        public ConnectionStates ConnectionState
        {
            get { return connectionState; }
            set
            {
                connectionState = value;
                onConnectionStateChanged.RaiseEvent(this,
                    new Entities.MonitoredServers.MonitoredServerStateChangedEventArgs(this, Entities.ALInfos.CollectionChangeTypes.Modify));
            }
        }

        [DataMember]
        public AuditStates AuditState
        {
            get { return auditState; }
            set
            {
                auditState = value;
                onAuditStateChanged.RaiseEvent(this,
                    new Entities.MonitoredServers.MonitoredServerStateChangedEventArgs(this, Entities.ALInfos.CollectionChangeTypes.Modify));
            }
        }


        public event EventHandler<Entities.MonitoredServers.MonitoredServerStateChangedEventArgs>
                                          OnConnectionStateChanged
        {
            add { onConnectionStateChanged.Event += value; }
            remove { onConnectionStateChanged.Event -= value; }
        }

        public event EventHandler<Entities.MonitoredServers.MonitoredServerStateChangedEventArgs>
                                          OnAuditStateChanged
        {
            add { onAuditStateChanged.Event += value; }
            remove { onAuditStateChanged.Event -= value; }
        }

        #endregion

        /// <summary>
        /// Clears every subscriber of both state events.
        /// </summary>
        internal void SetEventsToNull()
        {
            onAuditStateChanged.SetEventToNull();
            onConnectionStateChanged.SetEventToNull();
        }

        internal ManualResetEvent StopEvent { get; private set; }

        internal IEventWatcher EventWatcher { get; set; }
    }
}
