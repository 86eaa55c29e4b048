/*
 * Keeps a WPF-bound list of monitored servers in step with the service client, which calls back
 * through IMonitoredServersListCallback. The constructor loads the current list on a pool thread
 * and then renews the subscription every minute. Each change takes csLock and performs the
 * collection mutation on the ListView's dispatcher, because bound ObservableCollection changes are
 * expected on the GUI thread.
 */
using System;

using System.Collections.Generic;

using System.Collections.ObjectModel;

using System.Linq;


using System.Windows.Controls;

using System.Threading;

using ALTool.Examination;

using ALTool.Clients;

using System.ServiceModel;

using ALTool.ALService;





namespace ALTool

{
    class MonitoredServersCollection : ObservableCollection<MonitoredServerData>, IMonitoredServersListCallback

    {

        private ListView collectionOwner;

        private MonitoredServersClient serversClient;



        private readonly object csLock = new object();

        public MonitoredServersCollection(ListView collectionOwner)

        {

            this.collectionOwner = collectionOwner;

            serversClient = new MonitoredServersClient(this);

            

            // Runs for the life of the process; any exception, including one from the initial
            // load, is handed to MainWindow.Crash and ends the loop.
            ThreadPool.QueueUserWorkItem(
                                    (o) =>
                                    {

                                        try
                                        {
                                            serversClient.GetMonitoredServers().ToList().ForEach(x => MonitoredServerAdded(x));
                                            while (true)
                                            {
                                                Subscribe();

                                                Thread.Sleep(TimeSpan.FromMinutes(1));

                                            }
                                        }
                                        catch(Exception e)
                                        {
                                            MainWindow.Crash(e);
                                        }
                                    }
                                   );

        }



        void InvokeInGuiThread(Action action)

        {

            collectionOwner.Dispatcher.Invoke(action);
        }



        /// <summary>
        /// Matches on a case-insensitive domain plus either an equal name or a stored entry with an
        /// empty name; e.g. a stored entry with no name and domain CORP matches an incoming state
        /// for domain corp with any name.
        /// </summary>
        IEnumerable<MonitoredServerData> Find(MonitoredServerState obj)

        {

            var serverData = new MonitoredServerData(obj);
            return this.Where(x => (string.Compare(serverData.Name, x.Name, true) == 0 || string.IsNullOrEmpty(x.Name)) && string.Compare(serverData.Domain, x.Domain, true) == 0);

        }



        public void AddEmpty(MonitoredServerState obj)

        {
            lock (csLock)

            {

                if (Find(obj).Count() == 0 && !this.Any(x => string.Compare(x.Domain, obj.Domain, true) == 0))

                    MonitoredServerAdded(obj);

            }

        }



        public void MonitoredServerAdded(MonitoredServerState obj)

        {

            // Removes matching entries first so that an add replaces rather than duplicates;
            // csLock is reentrant, so calling this from inside MonitoredServerModify's lock does
            // not block.
            MonitoredServerRemoved(obj);

            lock (csLock)

                InvokeInGuiThread(() => this.Add(new MonitoredServerData(obj)));

        }



        public void MonitoredServerRemoved(MonitoredServerState obj)

        {

            // ToList materializes the matches before any Remove runs, so the query is not
            // enumerated while the collection changes.
            lock (csLock)

                Find(obj).ToList().ForEach(x => InvokeInGuiThread(() => this.Remove(x)));

        }



        public void MonitoredServerModify(MonitoredServerState obj)

        {
            lock (csLock)
            {
                // Matching entries are updated in place with Init, with a full add as the fallback
                // when none match.
                var elemsToInit = Find(obj);
                if (elemsToInit.Count() == 0)
                    MonitoredServerAdded(obj);
                else

                    elemsToInit.ToList().ForEach(x => x.Init(obj));
            }
        }



        public void MonitoredServerStateChanged(MonitoredServerState obj)

        {

            MonitoredServerModify(obj);

        }



        public void Subscribe()

        {
            serversClient.SubscribeOnMonitoredServers();
        }



    }

}
