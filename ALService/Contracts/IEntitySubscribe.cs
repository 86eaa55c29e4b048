/*
 * Contract with two operations that subscribe the caller to AL object info or to monitored
 * servers.
 */
using System.ServiceModel;

namespace ALService.Contracts
{
    [ServiceContract]
    public interface IEntitySubscribe
    {
		[OperationContract]
		void SubscribeOnALInfo();

		[OperationContract]
		void SubscribeOnMonitoredServers();
    }
}
