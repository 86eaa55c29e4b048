/*
 * Duplex WCF contract for the monitored server list. A client subscribes with
 * SubscribeOnMonitoredServers, and the callback contract carries added, removed, modified and
 * state-changed notices as MonitoredServerState values. GetMonitoredServers and RefreshStates are
 * license-checked request-reply calls.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ALService.EventWatch;
using ALService.License;

namespace ALService.Entities.MonitoredServers
{
    public interface IMonitoredServersListCallback
    {
        /// <summary>
        /// All four callbacks are one-way, so the service does not block on the client handling
        /// them.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void MonitoredServerAdded(MonitoredServerState obj);

        [OperationContract(IsOneWay = true)]
        void MonitoredServerRemoved(MonitoredServerState obj);

        [OperationContract(IsOneWay = true)]
        void MonitoredServerModify(MonitoredServerState obj);

        [OperationContract(IsOneWay = true)]
        void MonitoredServerStateChanged(MonitoredServerState obj);
    }

    [ServiceContract(CallbackContract = typeof(IMonitoredServersListCallback))]
    public interface IMonitoredServersList : ISubscribable
    {
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        void RefreshStates();

        [OperationContract(IsOneWay = true)]
        void SubscribeOnMonitoredServers();

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        IEnumerable<MonitoredServerState> GetMonitoredServers();

    }
}
