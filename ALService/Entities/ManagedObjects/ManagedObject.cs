using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using System.Security.Authentication;

using Domain = System.DirectoryServices.ActiveDirectory.Domain;
using DomainController = System.DirectoryServices.ActiveDirectory.DomainController;

using ALService.Infrastructure;
using ALService.Entities.MonitoredServers;
using ALService.EventWatch;
using ALService.Entities.ALInfos;

namespace ALService.Entities.ManagedObjects
{
    /// <summary>
    /// Coverts ManagedObjects object from (WCF class) to ALService's new abilities set.
    /// this class is intended to be used for serializing it to WCF module of ALService as an object of ALService class
    /// </summary>
    /// 
    [DataContract]
    public class ManagedObject: IDisposable
    {
        /// <summary>
        /// Kind or semantic type of the managed object
        /// </summary>
        [DataMember]
        public ManagedObjectTypes Kind { get; set; }

        /// <summary>
        /// Name of the object
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Should monitoredServers be inited is false
        /// </summary>
        private bool isInit = false;

        private static object stLock = new object();
        
        /// <summary>
        /// Initializes entities used by events by the managed object
        /// </summary>
        public void InitEvents()
        {
            // stLock is static and guards only the one-time creation of csLock. InitEvents must
            // run before Init, Dispose or any subscription to MonitoredServerChanged, because all
            // of them use csLock or monitoredServerChanged.
            lock (stLock)
            {
                if (isInit)
                {
                    return;
                }
                csLock = new object();
                isInit = true;
            }
            lock (csLock)
            {
                if (monitoredServerChanged == null)
                {
                    monitoredServerChanged = new ThreadSafetyEventProxy<MonitoredServerStateChangedEventArgs>(true);
                }
            }

        }

        /// <summary>
        /// Lock object to synchronize multi-threaded operations
        /// </summary>
        private object csLock;


        /// <summary>
        /// If managed object is a single DC, we first need to create an "empty" record to filter related events from this DC. 
        /// After GetMonitoredServers will be done we must trash that empty record as no need in it eventually
        /// </summary>
        MonitoredServer emptyServer;

        /// <summary>
        /// Initializes the managed object and its monitored servers using Kind and Name properties
        /// </summary>
        public void Init()
        {

            lock (csLock)
            {

                this.emptyServer = new MonitoredServer(true)
                {
                    ConnectionState = ConnectionStates.Connecting,
                    Type = Kind
                };
                
                if (Kind == ManagedObjectTypes.DC)
                {
                    emptyServer.Name = this.Name;
                }
                else
                {
                    emptyServer.Domain = this.Name;
                }

                // The placeholder is announced at once so subscribers see the target before the
                // first lookup, which can block on directory calls.
                RaiseOnMonitoredServerChanged(CollectionChangeTypes.Add, emptyServer.State);


                // It is a background thread so it does not keep the process alive. Exceptions are
                // caught because an unhandled one on a thread ends the process.
                new Thread(() =>
                {
                    try
                    {
                        StartMonitoring();
                    }
                    catch (Exception threadEx)
                    {
                        TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, threadEx);
                    }

                }) { IsBackground = true }.Start();

            }

        }

        private ThreadSafetyEventProxy<MonitoredServerStateChangedEventArgs> monitoredServerChanged;

        /// <summary>
        /// Occurs when the state of some monitored server changed
        /// </summary>
        public event EventHandler<MonitoredServerStateChangedEventArgs> MonitoredServerChanged
        {
            add
            {
                monitoredServerChanged.Event += value;
            }
            remove
            {
                monitoredServerChanged.Event -= value;
            }

        }

        private void RaiseOnMonitoredServerChanged(CollectionChangeTypes type, MonitoredServerState server)
        {
            monitoredServerChanged.RaiseEvent(this, new MonitoredServerStateChangedEventArgs(server, type));
        }
        
        /// <summary>
        /// Gets a collection of monitored servers
        /// </summary>  
        public List<MonitoredServer> MonitoredServers
        {
            get
            {
                List<MonitoredServer> res;
                // The list field is never reassigned, so it can serve as its own lock.
                lock (monitoredServers)
                {
                    res = monitoredServers.ToList();
                }
                return res;
            }

            private set
            {
                List<MonitoredServer> added;

                lock (monitoredServers)
                {
                    // The getter always returns a copy, so this only short-circuits when the very
                    // same list instance is passed in.
                    if (monitoredServers == value) return;

                    // Add is raised for every new server before any of them is initialized, so
                    // subscribers learn of a server before its own state events start arriving.
                    added = value.Except(monitoredServers, comparer).ToList();
                    added.ForEach(x => RaiseOnMonitoredServerChanged(CollectionChangeTypes.Add, x.State));
                    added.ForEach(InitMonitoredServer);
                    var removed = monitoredServers.Except(value, comparer).ToList();

                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "ManagedObject, MonitoredServers set [value.Count = {0}] ",
                                                      new object[] {
                                                      value.Count
                                                  });
                value.ForEach(item =>
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "[ value[i].Name = {0} ]",
                                                      new object[] {
                                                      item.Name                                                      
                                                  });
                });


                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "ManagedObject, MonitoredServers set [monitoredServers.Count = {0}] ",
                                                     new object[] {
                                                      monitoredServers.Count
                                                  });
                monitoredServers.ForEach(item =>
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "[ monitoredServers[i].Name = {0} ]",
                                                      new object[] {
                                                     item.Name
                                                  });
                });

                TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "ManagedObject, MonitoredServers set [removed.Count = {0}] ",
                                                     new object[] {
                                                      removed.Count
                                                  });
                removed.ForEach(item =>
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.MonitoringProfiler, "[ removed[i].Name = {0} ]",
                                                      new object[] {
                                                     item.Name
                                                  });
                });



                    // Remove is raised while each server is still intact, then it is disposed,
                    // then it is dropped from the list. The items come from monitoredServers
                    // itself, so Remove finds them by reference.
                    removed.ForEach(x => RaiseOnMonitoredServerChanged(CollectionChangeTypes.Remove, x.State));
                    removed.ForEach(x => x.Dispose());
                    removed.ForEach(item => monitoredServers.Remove(item));

                    monitoredServers.AddRange(added);
                }


            }

        }

        /// <summary>
        /// Gets servers that are monitored by the managed object
        /// </summary>
        /// <returns></returns>
        private List<MonitoredServer> GetMonitoredServers()
        {
            var ret = new List<MonitoredServer>();
            switch (Kind)
            {
                case ManagedObjectTypes.DC:
                    // An empty name adds no record for this line, so the refresh yields an empty
                    // list.
                    if (String.IsNullOrEmpty(Name))
                        TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, "One of lines in settings is empty");
                    else
                        ret.Add(GetSingleDCRecord(this));
                        break;

                case ManagedObjectTypes.PDCOnly:
                    ret.Add(GetPDCofDomain(Name));
                    break;

                case ManagedObjectTypes.AllDomainControllers:
                    ret.AddRange(GetDCsOfDomain(Name));
                    break;
            }
            // GetPDCofDomain returns null for an empty domain name, and such entries are dropped
            // here.
            return ret.Where(x => x != null).ToList();

        }

        /// <summary>
        /// Creates DC monitored server by name, checks if domain is set for that DC
        /// </summary>
        /// <param name="mo"></param>
        /// <returns></returns>
        private MonitoredServer GetSingleDCRecord(ManagedObject mo)
        {
            MonitoredServer server;
            
            try
            {
                ManagedObject.NetJoinStatus status = ManagedObject.NetJoinStatus.NetSetupUnknownStatus;

                string domain;
                                
                // A result of 0 means success. Any other code becomes a Win32Exception and is
                // turned into an error record below.
                int result = NetGetJoinInformation(mo.Name, out domain, out status);

                if (result == 0)
                {
                    // Only a domain-joined machine gets a domain, resolved through the directory
                    // to the domain's own name. A workgroup, unjoined or unknown status leaves it
                    // empty.
                    if (status == NetJoinStatus.NetSetupDomainName)
                        using (
                            var dcDomain =
                                System.DirectoryServices.ActiveDirectory.Domain.GetDomain(
                                    new DirectoryContext(DirectoryContextType.Domain, domain)))
                            domain = dcDomain.Name;
                    else
                        domain = "";

                    server = new MonitoredServer(true)
                                 {
                                     Domain = domain,
                                     ConnectionState = ConnectionStates.Initializing,
                                     Type = ManagedObjectTypes.DC,
                                     Name = mo.Name
                                 };
                }
                else
                    throw new Win32Exception(result);  
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, ex);

                server = new MonitoredServer(false)
                             {
                                 Name = mo.Name,
                                 Type = ManagedObjectTypes.DC,
                                 ConnectionStateError = ex.Message,
                                 ConnectionState = ConnectionStates.Error
                             };

            }

            return GetExistingOneOrNew(server);
        }

        /// <summary>
        /// Checks if that server is already monitored
        /// </summary>
        /// <param name="newOne"></param>
        /// <returns></returns>
        private MonitoredServer GetExistingOneOrNew(MonitoredServer newOne)
        {

            // Returning the instance already in the list lets the setter's comparer-based diff
            // treat it as unchanged. It is neither announced nor initialized again, and the
            // freshly built record is discarded. This is called from the refresh loop while csLock
            // is held.
            if (monitoredServers.Contains(newOne, comparer))
            {
                return monitoredServers.Find(item => item.Domain == newOne.Domain && item.Name == newOne.Name);
            }
            return newOne;
        }

        
        private static MonitoredServer GetErrorRecord(Exception ex, string domain, ManagedObjectTypes type)
        {
            return new MonitoredServer(false)
            {
                Domain = domain,
                Type = type,
                ConnectionStateError = String.Format(Properties.Resources.refreshDCListError, ex.Message),
                ConnectionState = ConnectionStates.Error
            };
        }
        
        // List of monitored servers
        List<MonitoredServer> monitoredServers = new List<MonitoredServer>();


        MonitoredServersComparer comparer = new MonitoredServersComparer();

        /// <summary>
        /// Gets DC servers of domain
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        private IEnumerable<MonitoredServer> GetDCsOfDomain(string domainName)
        {
            DomainControllerCollection domainControllersCollection = null;
            Domain domain = null;
            
            var ret = new List<MonitoredServer>();
            try
            {
                var domainContext = new DirectoryContext(DirectoryContextType.Domain, domainName);
                using (domain = Domain.GetDomain(domainContext))
                {
                    domainControllersCollection = domain.DomainControllers;
                    // The PDC name is read once per refresh. IsPDC is then set by exact,
                    // case-sensitive name match.
                    var pdcName = domain.PdcRoleOwner.Name;
                    foreach (DomainController item in domainControllersCollection)
                    {
                        try
                        {
                            // Each controller object is disposed once its name has been copied
                            // into the record.
                            using (DomainController dc = item)
                                ret.Add(GetExistingOneOrNew(new MonitoredServer(true)
                                {
                                    IsPDC = pdcName.Equals(item.Name),
                                    Name = item.Name,
                                    Domain = domain.Name,
                                    Type = ManagedObjectTypes.AllDomainControllers,
                                    ConnectionState = ConnectionStates.Initializing
                                }));
                        }
                        catch (Exception itemEx)
                        {
                            // A failure on one controller yields an error record carrying the
                            // domain but no name, and the loop goes on with the rest.
                            ret.Add(GetExistingOneOrNew(GetErrorRecord(itemEx, domainName, ManagedObjectTypes.AllDomainControllers)));
                        }
                    }
                }

            }
            catch (ActiveDirectoryOperationException ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, ex);
                // If the domain itself cannot be reached, ret holds only this error record, which
                // StartMonitoring treats as a failed refresh.
                ret.Add(GetExistingOneOrNew(GetErrorRecord(ex, domainName, ManagedObjectTypes.AllDomainControllers)));
            }
            catch (AuthenticationException ex) //Because of need to be member of higher roles
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, ex);
                ret.Add(GetExistingOneOrNew(GetErrorRecord(ex, domainName, ManagedObjectTypes.AllDomainControllers)));
            }
            catch (UnauthorizedAccessException ex)// if there are no user rights to connect
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, ex);
                ret.Add(GetExistingOneOrNew(GetErrorRecord(ex, domainName, ManagedObjectTypes.AllDomainControllers)));
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, ex);
                ret.Add(GetExistingOneOrNew(GetErrorRecord(ex, domainName, ManagedObjectTypes.AllDomainControllers)));
            }

            return ret;
        }


        [DllImport("Netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int NetGetJoinInformation(
            string server,
            out string domain,
            out NetJoinStatus status);

        /// <summary>
        /// The values follow the Win32 NETSETUP_JOIN_STATUS order, 0 to 3.
        /// </summary>
        public enum NetJoinStatus
        {
            NetSetupUnknownStatus = 0,
            NetSetupUnjoined,
            NetSetupWorkgroupName,
            NetSetupDomainName
        }

        /// <summary>
        /// Gets server object for PDC
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>

        private static MonitoredServer GetPDCofDomain(string domainName)
        {
            try
            {
                // Returning null rather than an error record means an empty setting produces no
                // entry at all.
                if (String.IsNullOrEmpty(domainName))
                { 
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, "Empty domain name");
                    return null;
                
                }

                using (
                    var dom = Domain.GetDomain(
                        new DirectoryContext(DirectoryContextType.Domain, domainName)))
                using (var pdc = dom.PdcRoleOwner)
                {
                    return new MonitoredServer(true)
                    {
                        Name = pdc.Name,
                        IsPDC = true,
                        Domain = dom.Name,
                        Type = ManagedObjectTypes.PDCOnly,
                        ConnectionState = ConnectionStates.Initializing
                    };
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported as one error record carrying the domain name, so the
                // refresh loop keeps the existing list.
                TraceLog.Instance.TraceError(TraceSubsystem.Monitoring, ex);
                return GetErrorRecord(ex, domainName, ManagedObjectTypes.PDCOnly);
            }
        }

        /// <summary>
        /// The method for thread to monitor servers and ensure that monitored servers' list is correct
        /// </summary>
        private void StartMonitoring()
        {
            bool set;
            do
            {
                try
                {
                    List<MonitoredServer> existing;
                    List<MonitoredServer> monitored;
                    bool hasErrors;
                    lock (csLock)
                    {
                        // This is a snapshot copy, used to restore servers if the lookup fails.
                        existing = this.MonitoredServers;
                        monitored = GetMonitoredServers();

                        // A refresh counts as failed only when it yields exactly one record and
                        // that record is an error. A partial result, such as several controllers
                        // with one error among them, is taken as the new list, and servers missing
                        // from it are removed.
                        hasErrors = monitored.Count == 1 && monitored.First().ConnectionState == ConnectionStates.Error;

                        // The placeholder announced by Init is withdrawn after the first lookup
                        // and before the setter raises Add for the real servers. Subscribers
                        // therefore see it removed before the real servers appear.
                        if (emptyServer != null)
                        {
                            RaiseOnMonitoredServerChanged(CollectionChangeTypes.Remove, emptyServer.State);
                            // This comes after the Remove event so that handlers attached to the
                            // placeholder are detached once it has been withdrawn.
                            emptyServer.State.SetEventsToNull();
                            emptyServer = null;
                        }

                        if (hasErrors)
                        {
                            // On a failed refresh the servers already monitored are appended, so
                            // the setter finds nothing to remove. The old list is kept and the
                            // error record is only added next to it.
                            monitored.AddRange(existing.Except(monitored, comparer));
                        }
                        this.MonitoredServers = monitored;
                    }
                }
                catch (Exception ex)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, ex);
                }

                // WaitOne returns true only once Dispose sets evStop. Otherwise it times out and
                // the list is refreshed again one minute later.
                set = evStop.WaitOne(TimeSpan.FromMinutes(1));

            } while (!set);
        }

        private readonly ManualResetEvent evStop = new ManualResetEvent(false);

        private void InitMonitoredServer(MonitoredServer server)
        {
            var state = server.State;
            // The server's State is captured and used as the sender, so state events carry the
            // same object passed in the Add and Remove events.
            server.OnStateChanged += (s, ea) => { monitoredServerChanged.RaiseEvent(state, ea); };
            server.Init();
        }

        #region IDisposable Members

        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    Exception error = null;
                    try
                    {
                        // Holding csLock keeps Dispose from overlapping a refresh in progress. If
                        // InitEvents was never called, csLock is null, and the resulting exception
                        // is caught and logged.
                        lock (csLock)
                        {

                            // evStop only ends the loop at its next wait. A refresh already past
                            // its wait completes first, once the lock is released.
                            evStop.Set();
                            var coll = this.MonitoredServers;
                            coll.ForEach(x => RaiseOnMonitoredServerChanged(CollectionChangeTypes.Remove, x.State));
                            coll.ForEach(x => x.Dispose());

                            // The placeholder is still present only if no refresh has finished
                            // yet.
                            if (emptyServer != null)
                            {
                                RaiseOnMonitoredServerChanged(CollectionChangeTypes.Remove, emptyServer.State);                                
                            }

                            // Subscribers are cleared last so they still receive the Remove events
                            // above.
                            monitoredServerChanged.SetEventToNull();
                            
                           
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }

                    if (error != null) TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, error);
                }
                // This is set even when cleanup failed, so a second call does nothing.
                disposed = true;
            }
        }

        ~ManagedObject()
        {
            // The finalizer path touches no managed objects. Servers are released and events
            // raised only through Dispose().
            Dispose(false);
        }

        #endregion
    }
}
