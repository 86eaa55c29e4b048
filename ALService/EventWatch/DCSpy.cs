/*
 * Watches domain controller security events and keeps account lockout state up to date. Watchers
 * made by CreateEventWatcher push each event into OnEventWatcherEventArrived. It routes logon
 * failures to one EventProcesser queue and every other event to a second. Both queues drain
 * through ProcessDCSpyEventArgs, which drops events it has already seen, raises EventArrived and
 * then dispatches on the event ID to the lockout, logon failure or unlock handler. A background
 * loop started by the constructor polls the directory at a set period and clears accounts that are
 * no longer locked. The lockedAccounts set is shared by these threads and is only touched under
 * its own lock.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using ALService.EventWatch.Factory;
using ALService.EventWatch.ProcessFinding;
using ALService.Entities.ALInfos;
using ALService.Entities.ManagedObjects;
using ALService.Infrastructure;
using ALService.Properties;
using ALService.RemoteControl.Notifications;
using ALService.RemoteControl.Senders;
using Microsoft.Win32;
using System.Runtime;
using EllaVanLib;

namespace ALService.EventWatch
{
    internal class DCSpy
    {
        /// <summary>
        /// Event IDs are grouped into the sets below, and each handler picks its case by testing
        /// whether the incoming EventID is in one of these arrays.
        /// </summary>
        public const int KerberosWin2008LogonFailure = 4771;
        public const int KerberosWin2003LogonFailure = 675;
        public const int NtlmWin2008LogonFailure = 4776;

        public static readonly int[] EvNtlmWin2003LogonFailure = { 680, 681 };
        public static readonly long[] EvAccLockout = { 644L, 4740L };
        public static readonly long[] EvKerberosLogonFailure = { KerberosWin2003LogonFailure, KerberosWin2008LogonFailure };
        /// <summary>
        /// Widens the int IDs to long so that all the sets share one element type; the result is
        /// {680, 681, 4776}.
        /// </summary>
        public static readonly long[] EvNtlmLogonFailure = EvNtlmWin2003LogonFailure.Concat(new[] { NtlmWin2008LogonFailure }).Select(x => (long)x).ToArray();
        /// <summary>
        /// Gives {675, 4771, 680, 681, 4776}, the set that sends an event to the logon queue.
        /// </summary>
        public static readonly long[] EvLogonFailure = EvKerberosLogonFailure.Concat(EvNtlmLogonFailure).ToArray();
        public static readonly long[] EvAccUnlocked = { 671L, 4767L };
        /// <summary>
        /// Holds every ID from the lockout, logon failure and unlock sets, nine in total.
        /// </summary>
        public static readonly long[] EvArr = EvAccLockout.Concat(EvLogonFailure).Concat(EvAccUnlocked).ToArray();

        #region Singleton

        private readonly SettingsManager sm;
        private readonly ThreadSafetyEventProxy<DCSpyEventArgs> eventArrived;

        private readonly ILManager ilManager = ILManager.Instance;

        /// <summary>
        /// List with locked accounts. That prevents adding same locked out users to the lockoutReport.
        /// That also prevents duplicate notifying and duplicate PF searchers enqueueing
        /// </summary>
        private readonly HashSet<SecurityIdentifier> lockedAccounts = new HashSet<SecurityIdentifier>();

        /// <summary>
        /// Optimization (CPU-bound) for spying for many servers
        /// </summary>
        private readonly CreatorsFactory eventWatcherFactory = new CreatorsFactory();

        /// <summary>
        /// Holds every event that has passed ProcessDCSpyEventArgs, compared by
        /// DCSpyEventArgsComparer. Both processor threads share it, so it is read and written only
        /// under its own lock.
        /// </summary>
        private readonly HashSet<DCSpyEventArgs> processedEvents = new HashSet<DCSpyEventArgs>(new DCSpyEventArgsComparer());

        private readonly EventWaitHandle ewhStopMonitoring = new AutoResetEvent(false);

        private readonly ManagedObjectsList managedObjects = SettingsManager.Instance.ManagedObjectsList;

        /// <summary>
        /// Each processor has its own queue and thread, so a burst of logon failures does not hold
        /// up lockout and unlock handling, which stays in arrival order on the lockout thread.
        /// </summary>
        private readonly EventProcesser lockoutProcessor;
        private readonly EventProcesser logonProcessor;

        private readonly ProcessFinder finder = new ProcessFinder();
        /// <summary>
        /// Queue of logon failure events handed to the ProcessFinder when process finding is
        /// enabled.
        /// </summary>
        private readonly EventSearchQueue failEventsQueue;
        private INotificationFormatter notificationFormatter;

        /// <summary>
        /// Ctor
        /// </summary>
        private DCSpy()
        {
            lockoutProcessor = new EventProcesser(ProcessDCSpyEventArgs);
            logonProcessor = new EventProcesser(ProcessDCSpyEventArgs);
            notificationFormatter = new TemplateNotificationFormatter();
            sm = SettingsManager.Instance;
            eventArrived = new ThreadSafetyEventProxy<DCSpyEventArgs>(false);
            failEventsQueue = new EventSearchQueue(finder);
            // The refresh period is read only once, so later registry changes do not affect a loop
            // that is already running.
            var interval = DomainSearchInterval;
            // The searcher loop only returns when the interval is 0, so it occupies a pool thread
            // for the life of the process.
            ThreadPool.QueueUserWorkItem(o => DomainLockedAccountsSearcher(interval));
            lockoutProcessor.RunWorkerAsync();
            logonProcessor.RunWorkerAsync();
        }

        public static DCSpy Instance { get; private set; }

        /// <summary>
        /// The single instance is built on first use of the type, and building it also starts the
        /// searcher loop and both processor threads.
        /// </summary>
        static DCSpy()
        {
            Instance = new DCSpy();
        }

        #endregion Singleton

        #region EventArrived

        #region Event realization with TS.

        /// <summary>
        /// Handlers are kept in a ThreadSafetyEventProxy and raised from ProcessDCSpyEventArgs,
        /// which runs on the processor threads rather than on the subscriber's thread.
        /// </summary>
        public event EventHandler<DCSpyEventArgs> EventArrived
        {
            add { eventArrived.Event += value; }
            remove { eventArrived.Event -= value; }
        }

        private void RaiseOnEventArrived(DCSpyEventArgs dea)
        {
            eventArrived.RaiseEvent(this, dea);
        }

        #endregion Event realization with TS.

        /// <summary>
        /// Receives events from every watcher made by CreateEventWatcher. It only logs and
        /// enqueues, so the handlers never run on the watcher's thread.
        /// </summary>
        private void OnEventWatcherEventArrived(object sender, DCSpyEventArgs e)
        {
            string accountName = "unknown";
            // The account name is used only in the trace line. Any failure to resolve it leaves
            // "unknown", and the event is still queued.
            try
            {
                accountName = e.Sid.ResolveToFullName(e.DCName);
            }
            catch
            {
            }
            
            TraceLog.Instance.TraceInformation(
                TraceSubsystem.Extended,
                "Event {0} (type {1}) comes to DCSpy from {2}. Account: {3}",
                e.RecordNumber,
                e.EventID,
                e.DCName, 
                accountName);
            try
            {
                // IDs 675, 4771, 680, 681 and 4776 go to the logon queue. Lockouts, unlocks and
                // any other ID go to the lockout queue.
                if (EvLogonFailure.Contains(e.EventID))
                {
                    logonProcessor.EnqueueEvent(e);
                }
                else
                {
                    lockoutProcessor.EnqueueEvent(e);
                }
            }
            catch (Exception exc)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, exc);
            }
        }

        #endregion EventArrived

        /// <summary>
        /// Read for each locked user the searcher loop finds. A missing value yields 0 and so
        /// false. Any exception, for example from a value that is not an integer, yields true.
        /// </summary>
        private static bool DontWaitLockoutEventToAddLockedAccount
        {
            get
            {
                try
                {
                    RegistryKey regKey = DB_Utils.GetOrCreateWorkedRegistryKey("Ellavan\\" + Resources.ProductCode, Registry.LocalMachine);
                    var value = (int) Registry.GetValue(regKey.Name, "DontWaitLockoutEventToAddLockedAccount", 0);
                    return value != 0;
                }
                catch (Exception exc)
                {
                    //no value or wrong format or error
                    TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, exc);
                    return true;
                }
            }
        }

        /// <summary>
        /// Seconds between searcher passes. It is 300 when the value is absent and 0 on any error,
        /// and 0 turns the searcher loop off entirely.
        /// </summary>
        private static int DomainSearchInterval
        {
            get
            {
                try
                {
                    RegistryKey regKey = DB_Utils.GetOrCreateWorkedRegistryKey("Ellavan\\" + Resources.ProductCode, Registry.LocalMachine);
                    return (int) Registry.GetValue(regKey.Name, "LockoutStatusRefreshPeriod", 300);
                }
                catch (Exception exc)
                {
                    //no value or wrong format
                    TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, exc);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Returns every user object under the searcher's root. On failure it returns null, which
        /// the caller filters out, so one unreachable root does not stop the pass over the others.
        /// </summary>
        private static SearchResultCollection GetSearchResults(DirectorySearcher searcher)
        {
            try
            {
                searcher.Filter = "(objectclass=user)";
                return searcher.FindAll();
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, ex);
                return null;
            }

        }

        /// <summary>
        /// In one cycle:
        /// - get all DirectorySearchers
        /// - for every one of them open search results
        /// - from search results list get all the users
        /// - check whether the user is locked out; add locked users, remove unlocked users from the locked accounts list
        /// - dispose processed resources
        /// </summary>
        /// <param name="seconds"></param>
        private void DomainLockedAccountsSearcher(int seconds)
        {
            if (seconds == 0) return;
            while (true)
            {
                try
                {
                    //receive searchers list
                    var searchers = managedObjects.GetDirectorySearchers().ToList();

                    //get searchers results
                    var results = searchers.Select(GetSearchResults).ToList();

                    //query the users
                    var users = results.Where(x => x != null).SelectMany(x => x.Cast<SearchResult>());

                    // Users are enumerated lazily across all result sets. A failure on one user is
                    // logged and the loop moves on to the next.
                    foreach (SearchResult u in users)
                    {
                        try
                        {
                            // Pauses 10 ms per user, so a pass over 3,000 users takes at least 30
                            // seconds before the period sleep even starts.
                            Thread.Sleep(10);
                            using (var de = u.GetDirectoryEntry())
                            {
                                var nativeObject = de.NativeObject;
                                if (nativeObject == null) continue;

                                // Reads the IsAccountLocked property by late binding on the native
                                // directory object.
                                var isLockedOut = (bool) (nativeObject.GetType().InvokeMember("IsAccountLocked", BindingFlags.GetProperty, null, nativeObject, null));
                                // A locked account is added to ALInfo here only when the flag
                                // allows it. Otherwise it is left for the lockout event handler.
                                if (isLockedOut && DontWaitLockoutEventToAddLockedAccount)
                                {
                                    ALInfo.Instance.AddALObjByLDAPPath(u.Path);
                                }

                                // Dropping an unlocked user from lockedAccounts means a later
                                // lockout event for that account is treated as new and sends a
                                // notification again.
                                if (!isLockedOut)
                                {
                                    RemoveFromLockedUsers(u.Path);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, "user: {0}\n{1}", u.Path, ex.ToString());
                        }
                    }

                    //dispose
                    results.ForEach(x => x?.Dispose());
                    // Each searcher's SearchRoot entry is disposed together with the searcher.
                    searchers.ForEach(x => { x.SearchRoot.Dispose(); x.Dispose(); });
                }
                catch (Exception ex)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
                }

                // The pause follows the pass, so the gap between the starts of two passes is the
                // pass time plus the period; with 300 s and a 40 s pass, that is about 340 s.
                Thread.Sleep(seconds * 1000);
            }
        }

        /// <summary>
        /// Works out the account SID from the LDAP path. It uses the objectsid bytes when that
        /// attribute is present, and otherwise falls back to
        /// ALObj.GetSIDFromDirectoryEntryBySamAccountName.
        /// </summary>
        private void RemoveFromLockedUsers(string path)
        {
            using (var de = new DirectoryEntry(path))
            {
                var objectSid = de.Properties["objectsid"];

                var sid = (objectSid.Count == 0) ? ALObj.GetSIDFromDirectoryEntryBySamAccountName(de) : new SecurityIdentifier((byte[])objectSid[0], 0);
                lock (lockedAccounts)
                {
                    lockedAccounts.Remove(sid);
                }
            }
        }
        
        /// <summary>
        /// Subscribes the new watcher to OnEventWatcherEventArrived so its events enter the queues.
        /// A null watcher from the creator is returned as is, with no subscription.
        /// </summary>
        public IEventWatcher CreateEventWatcher(MonitoredServerState server)
        {
            IEventWatcher watcher = eventWatcherFactory.GetEventWatcherCreator().CreateWatcher(server);

            if (watcher != null)
            {
                watcher.EventArrived += OnEventWatcherEventArrived;
            }
            return watcher;
        }
        
        /// <summary>
        /// When compName has no dot, the domain passed on is an empty string.
        /// </summary>
        public bool IsPDC(string compName)
        {
            // "dc1.corp.local" gives machine "dc1" and domain "corp.local".
            var machineParts = compName.Split('.');
            string machine = machineParts[0];
            string domain = machineParts.Length > 1 ? string.Join(".", machineParts.Skip(1)) : string.Empty;

            return managedObjects.IsPDC(machine, domain);
        }

        /// <summary>
        /// Runs on both processor threads. The duplicate check and the insert happen under one
        /// lock, so two equal events on different threads cannot both pass. EventArrived is raised
        /// for each new event before the ID-specific handler runs.
        /// </summary>
        private void ProcessDCSpyEventArgs(DCSpyEventArgs dea)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Processing event args info. Type {0}. Record number {1}", dea.EventID,dea.RecordNumber);
            lock (processedEvents)
            {
                if (processedEvents.Contains(dea))
                {
                    return;
                }
                processedEvents.Add(dea);
            }
            RaiseOnEventArrived(dea);
            // The three sets do not overlap, so at most one handler runs. An ID that is in none of
            // them is only raised and traced.
            if (EvAccLockout.Contains(dea.EventID))
            {
                DCSpyAccountLockedOut(dea);
            }
            else if (EvLogonFailure.Contains(dea.EventID))
            {
                // Wraps the args in ProcessEventArgs so that the handler's cast to
                // ProcessEventArgs for the process finding queue succeeds.
                var processArgs = new ProcessEventArgs(dea);
                DCSpyPreAuthenticationFailed(processArgs);
            }
            else if (EvAccUnlocked.Contains(dea.EventID))
            {
                DCSpyAccountUnlocked(dea);
            }
            TraceLog.Instance.TraceInformation(TraceSubsystem.Extended,"Processing finished for record number {0}", dea.RecordNumber);
        }

        /// <summary>
        /// Checked on each accepted logon failure. An absent value defaults to 1, and any error
        /// also counts as enabled.
        /// </summary>
        private static bool ProcessFindingEnabled
        {
            get
            {
                try
                {
                    var regKey = DB_Utils.GetOrCreateWorkedRegistryKey("Ellavan\\" + Resources.ProductCode, Registry.LocalMachine);
                    var value = (int)regKey.GetValue("PF_Enabled", 1);
                    return value != 0;
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core,exc);
                    return true;
                }
            }
        }

        #region Event realizations

        /// <summary>
        /// For both Kerberos and NTLM bad passwords and some another failures
        /// </summary>
        /// <param name="e"></param>
        private void DCSpyPreAuthenticationFailed(DCSpyEventArgs e)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.EventNotifications, "Logon failure event: #{0} from {1}. sid NTAccount: {2}. Time generated: {3}",
                e.RecordNumber, e.DCName, e.Sid, e.TimeGenerated);

            // ILManager.Instance.Add decides whether the event is handled at all. A false result
            // drops it before any queuing or counter update, and the other two handlers follow the
            // same rule.
            if (!ILManager.Instance.Add(e))
                return;

            // Process finding is queued for every accepted failure, including failures for
            // accounts that ALInfo does not track.
            if (ProcessFindingEnabled)
            {
                failEventsQueue.Enqueue(e as ProcessEventArgs);
            }

            try
            {
                var sid = e.Sid;

                // Only accounts already tracked in ALInfo get their bad password count refreshed.
                // Other accounts are not added here.
                if (!ALInfo.Instance.Contains(x => x.Sid == sid))
                {
                    return;
                }

                var obj = ALInfo.Instance.GetALObj(sid);

                obj?.UpdateBadPwdCount();
            }
            catch (ArgumentException exc)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, exc);
            }
        }

        /// <summary>
        /// Unlock event: #671 / #4767
        /// </summary>
        /// <param name="e"></param>
        private void DCSpyAccountUnlocked(DCSpyEventArgs e)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.EventNotifications, "Unlock event: #{0} from {1}. Generated time: {2}", e.RecordNumber, e.DCName, e.TimeGenerated);
            if (!ILManager.Instance.Add(e))
                return;

            // Removing the SID below lets the account's next lockout pass the duplicate check in
            // DCSpyAccountLockedOut.
            SecurityIdentifier sid = e.Sid;

            //remove account from list
            lock (lockedAccounts)
            {
                lockedAccounts.Remove(sid);
            }

            // Only tracked accounts are refreshed, so an unlock for an unknown SID changes nothing
            // beyond lockedAccounts.
            var obj = ALInfo.Instance.GetALObj(sid);
            if (obj != null)
            {
                obj.UpdateLockoutStatus();
                obj.UpdateBadPwdCount();
            }
        }

        /// <summary>
        /// Locked out event : #644 /#4740 is arrived from PDC
        /// </summary>
        /// <param name="e"></param>
        private void DCSpyAccountLockedOut(DCSpyEventArgs e)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.EventNotifications, "Locked out event: #{0} from {1}. Generated time: {2}", e.RecordNumber, e.DCName, e.TimeGenerated);
            if (!ILManager.Instance.Add(e))
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Cannot add event to ILManager. Sid is null? {0}", e.Sid == null);
                return;
            }

            var sid = e.Sid;

            // A temporary ALObj, disposed at the end of the block, with DCName set to the
            // reporting DC, fetches the account's current lockout status.
            using (var tmp = new ALObj(sid))
            {
                tmp.DCName = e.DCName;
                tmp.UpdateLockoutStatus();
                bool? isLocked = tmp.IsLockedOut;
                bool isNotificationDone;
                lock (lockedAccounts)
                {
                    isNotificationDone = lockedAccounts.Contains(sid);
                }
                TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "tmp.Obj.isLocked = {0}, sid is already locked = {1}",isLocked, isNotificationDone);

                // Stops only when the status is definitely false or the SID is already in
                // lockedAccounts. A null status still goes on to record the lockout.
                if (isLocked == false || isNotificationDone)
                {
                    return;
                }
            }

            var obj = ALInfo.Instance.GetOrAddALObjBySID(sid.Value);
            // The workstation is taken from the second insertion string of the event.
            obj.Workstation = e.InsertionStrings[1];
            obj.DCName = e.DCName;
            // Lockout time is stored in UTC, and the lockout counter grows by one for each
            // accepted lockout event.
            obj.LockoutTime = e.TimeGenerated.ToUniversalTime();
            obj.LockoutsCount++;
            obj.UpdateBadPwdCount();

            // Saving happens before the notification step, so the lockout stays recorded even if
            // sending the mail throws.
            ALInfo.Instance.Save();

            obj.UpdateLockoutStatus();

            //add account to locked accounts that prevent duplicate updating current info.db, duplicate notifying and duplicate PF searcher enqueueing
            lock (lockedAccounts)
            {
                lockedAccounts.Add(sid);
            }

            var notificationSettings = SettingsManager.Instance.GetNotificationsSettings();
            TraceLog.Instance.TraceInformation(TraceSubsystem.NotifyListExtended, "Notifications are enabled: {0}",notificationSettings.IsEnabled);
            // No mail goes out when notifications are off or the settings exclude this SID. Either
            // way, the lockout stays recorded and the SID stays in lockedAccounts.
            if (!notificationSettings.IsEnabled || !notificationSettings.ShouldSendNotification(obj.Sid))
            {
                return;
            }

            string subj = notificationFormatter.GetNotificationSubject(obj);
            string body = notificationFormatter.GetNotificationBody(obj, notificationSettings);
            // Subject and body come from the template formatter and are sent over SMTP.
            new SmtpNotificationRespondent().Response(subj, body);
        }

        #endregion Event realizations
    }
}
