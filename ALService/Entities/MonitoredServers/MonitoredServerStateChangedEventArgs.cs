/*
 * Event data carrying a monitored server's state together with the kind of collection change that
 * happened to it; both values are set once in the constructor.
 */
using System;

using ALService.Entities.ALInfos;
using ALService.EventWatch;

namespace ALService.Entities.MonitoredServers
{
    public class MonitoredServerStateChangedEventArgs : EventArgs
    {
        public CollectionChangeTypes ChangeType { get; private set; }
        public MonitoredServerState ServerState { get; private set; }
        public MonitoredServerStateChangedEventArgs(MonitoredServerState server, CollectionChangeTypes changeType)
        {
            ServerState = server;
            ChangeType = changeType;
        }
    }
}
