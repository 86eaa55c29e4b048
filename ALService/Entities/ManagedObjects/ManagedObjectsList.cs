/*
 * Keeps a lock-guarded list of managed objects and passes their monitored-server change events on
 * to the WCF callback channels of subscribed clients. Each object is keyed by its kind plus its
 * name, compared without regard to case. AddObject drops duplicates, wires the change handler and
 * initializes the object, and RemoveObject disposes matching entries before dropping them.
 * Subscribe records the caller's OperationContext, and InvokeCallbacks calls every recorded
 * channel and forgets those that throw. The domain-searcher and PDC helpers work on a snapshot of
 * server states taken under csCol, which guards the object list while the subscriber set is its
 * own lock.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ALService.Entities.ALInfos;
using ALService.Entities.MonitoredServers;
using ALService.EventWatch;
using ALService.Infrastructure;
using NetWrixLib;
#endregion

namespace ALService.Entities.ManagedObjects
{
    public class ManagedObjectsList: IMonitoredServersList, ISubscribable, IDisposable
    {
    #region Members

        /// <summary>
        /// Subscriber contexts, locked on the set itself; an entry leaves only when a call to its
        /// callback channel throws.
        /// </summary>
        readonly HashSet<OperationContext> _opContexts = new HashSet<OperationContext>();

        /// <summary>
        /// Guarded by csCol; through AddObject it never holds two entries with the same kind and
        /// case-insensitive name.
        /// </summary>
        private List<ManagedObject> objects = new List<ManagedObject>();

        private readonly Object csCol = new Object();

    #endregion

    #region Members: IMonitoredServersList implementation

        /// <summary>
        /// Registers the calling client exactly as Subscribe does, using the OperationContext of
        /// the current WCF call.
        /// </summary>
        public void SubscribeOnMonitoredServers()
        {
            this.Subscribe();
        }

    #endregion

    #region Methods

        public void AddObject(ManagedObject obj)
        {
            // The duplicate check and the add share one lock, so two concurrent calls for "DC1"
            // and "dc1" of the same kind add only one object. Init also runs under the lock, so
            // other list operations wait for it.
            lock(csCol)
            {
                // need to verify obj duplication here, because
                // when new monitored object must be added
                // row cannot be created while other duplication calls AddObject method
                if (objects.Any(x => x.Kind == obj.Kind && string.Compare(x.Name, obj.Name, true) == 0))
                    return;

                objects.Add(obj);

                obj.InitEvents();

                // The handler is attached before Init, so any change raised during Init already
                // reaches subscribers.
                obj.MonitoredServerChanged += OnMonitoredServerChanged;

                obj.Init();
            }
        }

        private void OnMonitoredServerChanged(Object sender, MonitoredServerStateChangedEventArgs e)
        {
            Action<IMonitoredServersListCallback> callback = null;

            // Any change type other than these three leaves callback null, and InvokeCallbacks
            // then returns without calling anyone.
            switch (e.ChangeType)
            {
                case CollectionChangeTypes.Add:
                    callback = x => x.MonitoredServerAdded(e.ServerState);
                    break;
                case CollectionChangeTypes.Modify:
                    callback = x => x.MonitoredServerModify(e.ServerState);
                    break;
                case CollectionChangeTypes.Remove:
                    callback = x => x.MonitoredServerRemoved(e.ServerState);
                    break;
            }
            InvokeCallbacks(callback);
        }

        public void RemoveObject(ManagedObjectTypes type, string name)
        {
            lock (csCol)
            {
                // Matching entries are disposed first and then removed with the same
                // case-insensitive predicate; no match leaves the list unchanged.
                objects.Where(x => x.Kind == type && string.Compare(x.Name, name, true) == 0).ToList().ForEach(x => x.Dispose());

                objects.RemoveAll(x => x.Kind == type && string.Compare(x.Name, name, true) == 0);
            }
        }

        public void RemoveObject(ManagedObject obj)
        {
            // Monitor locks are reentrant, so taking csCol again inside RemoveObject(type, name)
            // does not block. Removal goes by kind and name, so a different instance with the same
            // key is removed too.
            lock (csCol)
            {
                RemoveObject(obj.Kind, obj.Name);
            }
        }

        public void Subscribe()
        {
            // Null when called outside a WCF operation, in which case nothing is registered.
            var context = OperationContext.Current;

            var addContext = true;

            // A context is skipped if it or another context with the same SessionId is already
            // registered.
            lock (_opContexts)
                addContext = context != null && !_opContexts.Contains(context) &&
                             !_opContexts.Any(x => x.SessionId.Equals(context.SessionId));

            // Only the decision is made under the lock here; the add runs on a thread-pool thread,
            // so the context can appear after Subscribe has returned.
            ThreadPool.QueueUserWorkItem(o =>
            {
                if (addContext) lock (_opContexts) _opContexts.Add(context);

            }, null);
        }

        public void RefreshStates()
        {
        }

        public IEnumerable<MonitoredServerState> GetMonitoredServers()
        {
            IEnumerable<MonitoredServerState> result;

            // ToList copies the states inside the lock, so callers enumerate a snapshot without
            // holding csCol.
            lock (csCol)
                result = objects
                         .SelectMany(x => x.MonitoredServers.Select(s => s.State))
                         .ToList();

            return result;
        }

        protected void InvokeCallbacks(Action<IMonitoredServersListCallback> action)
        {
            if (action == null)
                return;

            var notworkingCallbacks = new HashSet<OperationContext>();

            lock (_opContexts)
            {
                // Channels are called while _opContexts is locked, so Subscribe's check waits
                // until every callback has returned.
                _opContexts.ToList().ForEach(
                    x =>
                    {
                        try
                        {
                            var callback = x.GetCallbackChannel<IMonitoredServersListCallback>();
                            action(callback);
                        }
                        catch
                        {
                            notworkingCallbacks.Add(x);
                        }
                    });

                // Failed channels are collected during the loop and removed only afterwards, so
                // the loop never runs over a set that is changing.
                _opContexts.RemoveWhere(notworkingCallbacks.Contains);
            }
        }

        public void Dispose()
        {
            // Disposes every object but leaves them in the list.
            lock (csCol)
                objects.ForEach(x => x.Dispose());
        }




    #endregion

        public void Clear()
        {
            lock (csCol)
            {
                // Each pass removes at least the first item, since it matches its own kind and
                // name, so the loop always ends; the nested lock is reentrant.
                while (objects.Count != 0)
                {
                    var item = objects.First();

                    RemoveObject(item);
                }
            }
        }


        
        /// <summary>
        /// This is lazy: the domain lookups run when the result is enumerated. A domain that fails
        /// is logged and skipped. The caller disposes each searcher's SearchRoot with the searcher.
        /// </summary>
        public IEnumerable<System.DirectoryServices.DirectorySearcher> GetDirectorySearchers()
        {
            // GetMonitoredServers runs when this method is called; only the per-domain lookups
            // wait for enumeration. Distinct compares domain strings with case, so "corp.local"
            // and "CORP.local" are looked up separately.
            return
                GetMonitoredServers()
                .Select(x => x.Domain)
                .Distinct()
                .Select(x =>
                {
                    try
                    {
                        // The Domain is disposed as the lambda returns; its DirectoryEntry stays open
                        // as the returned searcher's root.
                        using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                            new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain, x)
                        ))
                            return new System.DirectoryServices.DirectorySearcher(domain.GetDirectoryEntry());
                    }
                    catch(Exception exc)
                    {
                        // Returning null lets the final Where drop this domain while the others
                        // are still yielded.
                        TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, "Domain error: {0}\n{1}", x, exc);
                        return null;
                    }
                })
                .Where(x => x != null);
        }

        public bool IsPDC(string name, string domain)
        {
            // Matches a PDC whose host part before the first dot equals name without regard to
            // case, so "dc1.corp.local" matches "DC1". The domain must match exactly, while a null
            // or empty domain matches any.
            return GetMonitoredServers().Any(x => 
                x.IsPDC && 
                (x.Domain.Equals(domain) || string.IsNullOrEmpty(domain)) &&
                x.Name.Split('.')[0].ToLower().Equals(name.ToLower())
                );
        }
    }
}
