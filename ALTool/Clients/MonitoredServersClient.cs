/*
 * Wraps the monitored-servers service, routing each query through the inherited ServiceAction
 * helper. The supplied collection is wrapped in a WCF InstanceContext, so it serves as the
 * callback object for the duplex proxy. Each new proxy subscribes straight away, so server
 * notifications reach that collection.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ALTool.ALService;

namespace ALTool.Clients
{
    internal class MonitoredServersClient : DefaultServiceClient<MonitoredServersListClient, IMonitoredServersList>
    {
        private InstanceContext context;
        private readonly MonitoredServersCollection collection;

        public MonitoredServersClient(MonitoredServersCollection monitoredServersCollection)
        {
            collection = monitoredServersCollection;
            context = new InstanceContext(monitoredServersCollection);
        }
     
        /// <summary>
        /// Builds a fresh context around the same collection for every proxy and replaces the
        /// stored one, so OnClose closes the context of the latest proxy.
        /// </summary>
        protected override MonitoredServersListClient CreateClient()
        {
            context = new InstanceContext(collection);
            var client = new MonitoredServersListClient(context);
            client.SubscribeOnMonitoredServers();
            return client;
        }

        protected override void OnClose()
        {
            if ((context != null) &&
                (context.State == CommunicationState.Opened))
            {
                context.Close();
            }
        }

        internal List<MonitoredServerState> GetMonitoredServers()
        {
            return ServiceAction(x => x.GetMonitoredServers());
        }
        internal void SubscribeOnMonitoredServers()
        {
            ServiceAction(x => x.SubscribeOnMonitoredServers());
        }
    }
}
