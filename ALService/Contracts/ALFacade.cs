/*
 * Exposes the service's WCF operations as one class that implements many contracts. Nearly every
 * operation just forwards to a shared singleton: settings and remote control go to
 * SettingsManager, tracked objects to ALInfo, task sessions to SessionManager, tasks to Scheduler
 * and licensing to LicenseManager. Security calls instead build a new SecuritySettings each time.
 * Because a fresh instance serves each request and requests may run concurrently, anything that
 * must outlive a call lives in those singletons or behind the static lock. PrintLog is the one
 * operation with its own logic, keeping a newest-first text log in a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ALService.Entities;
using ALService.Entities.ALInfos;
using ALService.Entities.ManagedObjects;
using ALService.Entities.MonitoredServers;
using ALService.EventWatch;
using ALService.Infrastructure;
using ALService.License;
using ALService.RemoteControl;
using ALService.Security;
using ALService.Tasks;

namespace ALService.Contracts
{
    /// <summary>
    /// PerCall makes WCF create a new ALFacade for every request, and Multiple lets requests run in
    /// parallel, so instance fields such as logFileName are set up again on each call and shared
    /// resources need the static lock.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ALFacade : ISettingsManager, ISecuritySettings, IRemoteControlSettings, IALInfo, IALInfoStream, IMonitoredServersList, ISubscribable
        , ITasksAuditLog, IScheduler, ILicenseManager, IUtilsService
    {
        /// <summary>
        /// Static so that every per-call instance locks the same object; PrintLog relies on it to
        /// keep its read-then-rewrite of the log file from interleaving across concurrent calls.
        /// </summary>
        static readonly object csLock = new Object();

        /// <summary>
        /// Monitored-server operations go to the managed objects list held by the settings
        /// singleton, fetched again on each access.
        /// </summary>
        internal static IMonitoredServersList MonitoredServersList
        {
            get
            {
                return SettingsManager.Instance.ManagedObjectsList;
            }
        }

        #region ISettingsManager Members
        /// <summary>
        /// Before setup has been done, the default managed object, when one exists, is appended
        /// after the configured ones so clients still see it; after setup only the configured list
        /// is returned. For example, two configured objects and no setup give three entries.
        /// </summary>
        public ManagedObject[] GetManagedObjects()
        {
            bool wasSetup = SettingsManager.Instance.WasSetup();
            var managedObjects = SettingsManager.Instance.GetManagedObjects();
            var defaultManagedObject = SettingsManager.Instance.DefaultManagedObject;
            if (!wasSetup && defaultManagedObject != null)
            {
                return managedObjects.Concat(new[] { defaultManagedObject }).ToArray();
            }
            return managedObjects;
        }

        public bool AddManagedObject(ManagedObjectTypes type, string name)
        {
            return SettingsManager.Instance.AddManagedObject(type, name);
        }

        public bool RemoveManagedObject(ManagedObjectTypes type, string name)
        {
            return SettingsManager.Instance.RemoveManagedObject(type, name);
        }

        public bool RemoveAllManagedObjects()
        {
            return SettingsManager.Instance.RemoveAllManagedObjects();
        }

        public NotificationsSettings GetNotificationsSettings()
        {
            return SettingsManager.Instance.GetNotificationsSettings();
        }

        public void SetNotificationsSettings(NotificationsSettings settings)
        {
            SettingsManager.Instance.SetNotificationsSettings(settings);
        }

        public bool WasSetup()
        {
            return SettingsManager.Instance.WasSetup();
        }

        public bool ResetSettings(IEnumerable<ManagedObject> objects)
        {
            return SettingsManager.Instance.ResetSettings(objects);
        }

        #endregion

        #region ISecuritySettings Members

        /// <summary>
        /// Each security operation builds its own SecuritySettings instead of sharing one, so the
        /// facade keeps nothing between these calls.
        /// </summary>
        public SecurityEntity[] GetEntities()
        {
            return new SecuritySettings().GetEntities();
        }

        public SecurityEntity[] GetEntities(string role)
        {
            return new SecuritySettings().GetEntities(role);
        }

        public void AddEntity(SecurityEntity entity)
        {
            new SecuritySettings().AddEntity(entity);
        }

        public void RemoveEntity(SecurityEntity entity)
        {
            new SecuritySettings().RemoveEntity(entity);
        }

        public void CheckProgramAccess()
        {
        }

        public void CheckSettingsAccess()
        {
        }

        /// <summary>
        /// The changes are queued on the thread pool and the method returns at once, so the caller
        /// gets no completion signal and no exception from applying them.
        /// </summary>
        public void ChangeSecurityEntities(IEnumerable<SecurityEntityChanging> changes)
        {
            ThreadPool.QueueUserWorkItem((o) => new SecuritySettings().ChangeSecurityEntities(changes));
        }
        #endregion

        #region ISubscribable Members

        public void SubscribeOnALInfo()
        {
            ALInfo.Instance.Subscribe();
        }

        #endregion

        #region IMonitoredServersList Members
        public void SubscribeOnMonitoredServers()
        {
            MonitoredServersList.Subscribe();
        }

        public void AddALObjByLDAPPath(string ldapALObj)
        {
            ALInfo.Instance.AddALObjByLDAPPath(ldapALObj);
        }

        public void AddALObjByName(string upnALObj)
        {
            ALInfo.Instance.AddALObjByName(upnALObj);
        }

        public void RemoveALObj(string sidALObj)
        {
            ALInfo.Instance.RemoveALObj(sidALObj);
        }

        public Entities.ALInfos.ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria)
        {
            return ALInfo.Instance.TakeALObjects(from, count, locked, notlocked, criteria);
        }

        public ALObjTransferModel FindALObjects(string name, int from, int count)
        {
            return ALInfo.Instance.FindALObjects(name, from, count);
        }

        public ALObjTransferModel GetAllObjects(bool locked, bool notlocked)
        {
            return ALInfo.Instance.GetAllObjects(locked, notlocked);
        }

        /// <summary>
        /// Subscribes to object updates first, then to monitored-server updates.
        /// </summary>
        public void Subscribe()
        {
            SubscribeOnALInfo();
            SubscribeOnMonitoredServers();
        }

        public int LockedCount()
        {
            return ALInfo.Instance.LockedCount();
        }

        public int UnlockedCount()
        {
            return ALInfo.Instance.UnlockedCount();
        }

        public bool Contains(string sid)
        {
            return ALInfo.Instance.Contains(sid);
        }

        public void RefreshStates()
        {
            MonitoredServersList.RefreshStates();
        }

        public IEnumerable<MonitoredServerState> GetMonitoredServers()
        {
            return MonitoredServersList.GetMonitoredServers();
        }
        #endregion

        #region IALInfoStream
        public void AddALObjects(Stream stream)
        {
            ALInfo.Instance.AddALObjects(stream);
        }

        public void RemoveALObjects(Stream stream)
        {
            ALInfo.Instance.RemoveALObjects(stream);
        }

        #endregion

        #region ITasksAuditLog Members

        public void SubscribeOnTasks()
        {
            SessionManager.Instance.SubscribeOnTasks();
        }

        public SessionElemData[] GetSessionElements(string sid)
        {
            return SessionManager.Instance.GetSessionElements(sid);
        }

        /// <summary>
        /// The filter is deferred: GetSessionElements runs for each SID only when the result is
        /// enumerated, such as when WCF serializes the reply, and SIDs with zero elements are
        /// dropped.
        /// </summary>
        public IEnumerable<string> SidsWithDetails(IEnumerable<string> sids)
        {
            return sids.Where(x => GetSessionElements(x).Count() != 0);
        }

        public SessionElemData GetReport(int id)
        {
            throw new NotSupportedException();
        }

        public void Refresh()
        {
            SessionManager.Instance.Refresh();
        }

        public bool HasDetails(string sid)
        {
            return SessionManager.Instance.HasDetails(sid);
        }

        #endregion

        #region IScheduler Members

        public bool IsUserExamining(string sid)
        {
            return global::ALService.Infrastructure.Scheduler.TheInstance.IsUserExamining(sid);
        }
        #endregion

        /// <summary>
        /// A relative name, so the file is resolved against the process's current directory.
        /// </summary>
        string logFileName = "userlog.log";
        /// <summary>
        /// Prepends the entry and a blank line to the existing content, so the newest entry is at
        /// the top; the whole file is read and rewritten on every call.
        /// </summary>
        public void PrintLog(string entry)
        {
            lock (csLock)
            {

                try
                {
                    var oldcontent = File.Exists(logFileName) ? File.ReadAllText(logFileName) : "";
                    File.WriteAllText(logFileName, entry+ Environment.NewLine+ Environment.NewLine +  oldcontent);
                }
                catch (Exception ex)
                {
                    // Any I/O failure is traced as a warning and not reported to the caller.
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
                }
            }
        }

        /// <summary>
        /// Exceptions from the scheduler are caught and dropped here, so a caller cannot tell
        /// whether the task was queued.
        /// </summary>
        public void AddTask(TaskTypes tt, string ALObjSID, string additionalParameter)
        {
            try
            {
                Scheduler.TheInstance.AddTask(tt, ALObjSID, additionalParameter);
            }
            catch
            {

            }
        }

        #region ITasksAuditLog Members

        public void StopExecution(int id)
        {
            SessionManager.Instance.StopExecution(id);
        }

        #endregion

        #region IRemoteControlSettings Members
        public RemoteControlSettings GetRemoteControlSettings()
        {
            return SettingsManager.Instance.GetRemoteControlSettings();
        }

        public void SetRemoteControlSettings(RemoteControlSettings settings)
        {
            SettingsManager.Instance.SetRemoteControlSettings(settings);
        }
        #endregion

        #region ILicenseManager Members

        public LicenseInfo GetLicenseInfo()
        {
            return LicenseManager.Instance.GetLicenseInfo();
        }

        public bool EnterLicense(string name, string count, string code)
        {
            return LicenseManager.Instance.EnterLicense(name, count, code);
        }
        #endregion

        #region IUtilsService Members

        public string GetSidFromLdapPath(string ldapPath)
        {
            // Resolved through a fresh SecuritySettings, like the other security calls.
            return new SecuritySettings().GetSidFromLdapPath(ldapPath);
        }

        public string ResolveSID(string sid)
        {
            return ALInfo.Instance.ResolveSID(sid);
        }

        #endregion
    }
}
