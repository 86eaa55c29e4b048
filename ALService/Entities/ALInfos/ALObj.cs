/*
 * Tracks one directory user, identified by SID, together with the details of a lockout
 * (controller, workstation, time and counts). The SID is serialized as a string and parsed on
 * demand. Lockout state and bad password count are refreshed on a thread-pool worker that reads a
 * cached DirectoryEntry, found by samAccountName in the user's domain. Work on that entry is
 * serialized by dirEntryLock, and csObj lets only one refresh run at a time. Changes to the count,
 * the lockout flag or the current operation raise events that carry an ALObjData snapshot.
 * Constructors call Init, and a deserialized instance needs it too: field initializers don't run
 * there, and csObj stays null until Init.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using ALService.EventWatch;
using ALService.Infrastructure;
using ALService.Properties;
using ALService.Tasks;
using System.Management;
using System.Runtime.Serialization;
using System.Reflection;

namespace ALService.Entities.ALInfos
{
    [DataContract]
    public class ALObj : IDisposable
    {
        /// <summary>
        /// This object is used to synchronize concurrent access (e.g. async lockout status updates and operations like setting account properties)
        /// </summary>
        
        //this object is used to sync different thread access. Please make sure you don't call consumer provided actions from within this thread
        object dirEntryLock = new object();

        /// <summary>
        /// These are created here and again in Init, because a deserialized instance skips field
        /// initializers. The event accessors and the Raise methods below all go through them.
        /// </summary>
        private ThreadSafetyEventProxy<StateChangedEventArgs> onPwdCountChanged = new ThreadSafetyEventProxy<StateChangedEventArgs>(waitFromOtherThread: false);
        private ThreadSafetyEventProxy<StateChangedEventArgs> onStateChanged = new ThreadSafetyEventProxy<StateChangedEventArgs>(waitFromOtherThread: false);
        private ThreadSafetyEventProxy<StateChangedEventArgs> onOperationChanged = new ThreadSafetyEventProxy<StateChangedEventArgs>(waitFromOtherThread: false);

        //we cannot use IdentityReference (which hold SecurityIdentifier) here due to name of type as member is incompattible with datacontract
        protected SecurityIdentifier sid;

        /// <summary>
        /// This is the serialized form of the SID. Sid parses it lazily into the sid field on first
        /// access, so a deserialized object needs only this string.
        /// </summary>
        [DataMember, Obfuscation(Exclude = true)]
        protected string strSid;

        public SecurityIdentifier Sid
        {
            // Caches the parsed value. The SecurityIdentifier constructor throws if strSid is not
            // a valid SID string.
            get { return sid ?? (sid = new SecurityIdentifier(strSid)); }
        }

        /// <summary>
        /// Recreates the event proxies and lock objects, then queues the first background refresh.
        /// Handlers subscribed before this call are lost, because the proxies holding them are
        /// replaced.
        /// </summary>
        public void Init()
        {
            onStateChanged = new ThreadSafetyEventProxy<StateChangedEventArgs>(waitFromOtherThread: false);
            onPwdCountChanged = new ThreadSafetyEventProxy<StateChangedEventArgs>(waitFromOtherThread: false);
            onOperationChanged = new ThreadSafetyEventProxy<StateChangedEventArgs>(waitFromOtherThread: false);
            csObj = new object();
            csFullName = new object();
            dirEntryLock = new object();
            StartAsyncLockoutStatusUpdate();
        }

        /// <summary>
        /// Sets only the string form; sid keeps any value it has already parsed.
        /// </summary>
        internal string StrSid { set { strSid = value; } }

        [Flags]
        // UserInfo (based on netapi32 UF flags)
        enum UserInfoFlags
        {
            /// <summary>
            /// Only the lockout bit is declared; UpdateLockoutStatus tests it in
            /// msDS-User-Account-Control-Computed.
            /// </summary>
            Lockout = 0x0010
        };

        [Flags]
        enum UserAccountControlFlags
        {
            /// <summary>
            /// ResetLastPwdSet checks this flag after pwdLastSet has been cleared.
            /// </summary>
            DONT_EXPIRE_PASSWORD = 0x00010000
        };

        private int badPwdCount;

        [DataMember, Obfuscation(Exclude = true)]
        public string DCName { get; set;}

        [DataMember]
        public bool HasDetails { get; set;}


        [DataMember, Obfuscation(Exclude = true)]
        public string Workstation { get;set;}

        [DataMember, Obfuscation(Exclude = true)]
        public DateTime? LockoutTime { get; set;}

        [DataMember]
        public int BadPwdCount
        {
            get { return badPwdCount; }
            set
            {
                // The event is raised only on a real change, so repeated background refreshes that
                // read the same count stay silent.
                if (value != badPwdCount)
                {
                    badPwdCount = value;
                    RaiseOnPwdCountChanged();
                }
            }
        }

        [DataMember, Obfuscation(Exclude = true)]
        public int LockoutsCount { get; set; }

        [DataMember, Obfuscation(Exclude = true)]
        public string DomainFQDN { get; set; }

        /// <summary>
        /// Gets the SID of the object at the given LDAP path
        /// </summary>
        /// <param name="ldapALObj">LDAP path to assigned user</param>
        /// <returns></returns>
        public static SecurityIdentifier GetSidByLdapPath(string ldapALObj)
        {
            DirectoryEntry entry = new DirectoryEntry(ldapALObj);
            var sidValue = entry.Properties["objectsid"];
            // Uses objectsid when the entry has it. When the attribute is absent, it falls back to
            // translating DOMAIN\samAccountName through NTAccount.
            return sidValue.Count == 0
                ? GetSIDFromDirectoryEntryBySamAccountName(entry)
                : new SecurityIdentifier((byte[]) sidValue[0], 0);
        }

        public static SecurityIdentifier GetSIDFromDirectoryEntryBySamAccountName(DirectoryEntry entry)
        {
            string samAccountName = (string)entry.Properties["samaccountname"][0];
            string domain = GetDomainNameFromLdapPath(entry.Path);
            // For example, domain SALES and account svc01 give SALES\svc01.
            string domainSamAccountName = domain + "\\" + samAccountName;
            TraceLog.Instance.TraceInformation(TraceSubsystem.Security, "Getting sid by name and domain: {0}",
                                                domainSamAccountName);
            NTAccount account = new NTAccount(domainSamAccountName);
            // Translate throws IdentityNotMappedException when the account name cannot be
            // resolved.
            return (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
        }

        /// <summary>
        /// Walks up the directory tree from path. At each level it reads the object's objectclass
        /// values: if any equals "domain" (ignoring case), it returns that object's name attribute;
        /// otherwise it recurses on the parent's path. A null or empty path throws before any bind.
        /// Each level keeps its entry and searcher open until the deeper calls return.
        /// </summary>
        internal static string GetDomainNameFromLdapPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("Immaculate conception (Can't find domain parent)");
            }

            using (var entry = new DirectoryEntry(path))
            {
                using (var searcher = new DirectorySearcher(entry))
                {
                    var parentProperty = searcher.FindOne().Properties;

                    var categories = from object x in parentProperty["objectclass"] select x.ToString();

                    if (categories.Any(x => string.Compare(x, "domain", ignoreCase: true) == 0))
                        return (string)parentProperty["name"][0];

                    return GetDomainNameFromLdapPath(entry.Parent.Path);
                }
            }
        }

        /// <summary>
        /// Joins the DC= components of a distinguished-name style path with dots, matching the
        /// prefix without regard to case. For example, CN=u,OU=x,DC=corp,DC=example,DC=com gives
        /// corp.example.com. Other components are dropped, a path with no DC= parts gives an empty
        /// string, and a null or empty path throws.
        /// </summary>
        internal static string GetFQDNFromLdapPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new Exception("Empty LDAP path");
            }
            var splitted = path.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Where(x => x.StartsWith("DC=", StringComparison.InvariantCultureIgnoreCase))
                .Select(x => x.Remove(0, 3)).ToArray();

            return string.Join(".", splitted);
        }


        /// <summary>
        /// Returns the cached value at once and queues a refresh, so a caller sees the result of
        /// the previous refresh. Null means unknown or not yet read.
        /// </summary>
        public bool? IsLockedOut
        {
            get
            {
                StartAsyncLockoutStatusUpdate();
                return isLockedOut;
            }
        }

        public string Name
        {
            get
            {
                // Takes the segment after the first backslash of FullName; for example,
                // SALES\svc01 gives svc01.
                return FullName.Split('\\')[1];
            }
        }

        public string Domain
        {
            get
            {
                // Every domain lookup below (GetDCs, GetDCorPDC, UpdateDirectoryEntry,
                // ResetLastPwdSet) derives its domain from this, so each call resolves FullName
                // again.
                return FullName.Split('\\')[0];
            }
        }

        /// <summary>
        /// Queries Win32_UserAccount for the matching sid and stores its Caption in wmiFullName.
        /// Because of TryEnter, a concurrent caller skips rather than waits, and the method returns
        /// at once while csFullName is null, as it is before Init.
        /// </summary>
        private void UpdateFullNameViaWMI()
        {
            if(csFullName == null) return;

            if (Monitor.TryEnter(csFullName))
            {
                try
                {
                    try
                    {
                        ManagementScope scope = new ManagementScope();
                        if (!string.IsNullOrEmpty(scope.Path.Server))
                        {
                            scope.Path.Server = DCName;
                        }
                        SelectQuery query = new SelectQuery("Win32_UserAccount", string.Format("sid = '{0}'", Sid.Value));
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                        using (ManagementObjectCollection coll = searcher.Get())
                        {
                            var objs = coll.Cast<ManagementBaseObject>().ToList();
                            // If no account matches, First throws, and the general catch below
                            // traces the failure.
                            string fname = objs.First()["Caption"] as string;
                            objs.ForEach(x => x.Dispose());
                            wmiFullName = fname;
                        }
                    }
                    catch (ManagementException e)
                    {
                        // A WMI timeout is swallowed without a trace; in every failure case
                        // wmiFullName keeps its earlier value.
                        if (e.ErrorCode != ManagementStatus.Timedout)
                        {
                            TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, "WMI Resolving sid: {0}", e);
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, "WMI Resolving sid: {0}", e);
                        return;
                    }
                }
                finally
                {
                    Monitor.Exit(csFullName);
                }
            }
        }

        string wmiFullName = null;
        object csFullName = null;

        /// <summary>
        /// Tries resolution in a fixed order and moves on whenever an attempt throws: null server
        /// first, then DCName, then DomainFQDN, then ResolveOnAnyDC. If all of them fail, it traces
        /// a warning and returns the SID string itself.
        /// </summary>
        public string FullName
        {
            get
            {
                try
                {
                    try
                    {
                        return Sid.ResolveToFullName(null);
                    }
                    catch
                    {
                        try
                        {
                            return Sid.ResolveToFullName(DCName);
                        }
                        catch
                        {
                            try
                            {
                                return Sid.ResolveToFullName(DomainFQDN);
                            }
                            catch
                            {
                                return Sid.ResolveOnAnyDC(DomainFQDN);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, "Failed to translate sid: {0}:\n{1}", Sid.Value, e);
                    return Sid.Value;
                }
              
            }
        }
        #region Constructors
        /// <summary>
        /// This constructor leaves sid, csObj and csFullName unset. IsLockedOut therefore queues no
        /// refresh until Init is called.
        /// </summary>
        public ALObj()
        {
            
        }

        /// <summary>
        /// Stores both the parsed and the string SID, so Sid needs no parsing. Init then queues the
        /// first background refresh immediately.
        /// </summary>
        public ALObj(SecurityIdentifier sid, string DCName, string Workstation, DateTime? LockoutTime)
        {
            this.sid = sid;
            this.strSid = sid.Value;
            this.DCName = DCName;
            this.Workstation = Workstation;
            this.LockoutTime = LockoutTime;
            Init();
        }

        /// <summary>
        /// Empty DCName makes GetDCorPDC fall back to the PDC and GetDirectoryEntryOfDomain fall
        /// back to the domain's own entry.
        /// </summary>
        public ALObj(SecurityIdentifier sid)
            : this(sid: sid,
                   DCName: "",
                   Workstation: "",
                   LockoutTime: null)
        {
        }
        #endregion

        /// <summary>
        /// Lazily yields each domain controller name of the user's domain, or of the current domain
        /// when Domain is empty. The Domain object and each controller are disposed as enumeration
        /// advances or ends.
        /// </summary>
        private IEnumerable<string> GetDCs()
        {
            Domain d = string.IsNullOrEmpty(Domain)
                ? System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain()
                : System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain));

            using (d)
                foreach (DomainController dc in d.DomainControllers)
                    using (dc)
                        yield return dc.Name;
        }

        /// <summary>
        /// Prefers the DCName recorded with the lockout; otherwise it asks the user's domain for
        /// its PDC role owner.
        /// </summary>
        private string GetDCorPDC()
        {
            if (!string.IsNullOrEmpty(DCName))
            {
                return DCName;
            }

            using (var d = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain)))
                using (var pdc = d.PdcRoleOwner)
                    return pdc.Name;
        }

        /// <summary>
        /// When DCName is set, binds through it, so the search runs against the controller that
        /// recorded the lockout. The caller owns and disposes the returned entry.
        /// </summary>
        private DirectoryEntry GetDirectoryEntryOfDomain(Domain domain)
        {

            if (string.IsNullOrEmpty(DCName))
            {
                return domain.GetDirectoryEntry();
            }
            Domain d = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.DirectoryServer, DCName));
            if (d == null)
            {
                return domain.GetDirectoryEntry();
            }
            return d.GetDirectoryEntry();
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filter values as a backslash plus two
        /// hex digits. For example, a(b) becomes a\28b\29. Null and empty strings are returned
        /// unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var sb = new System.Text.StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Disposes the old cached entry and searches the user's domain for a user whose
        /// samAccountName equals Name. It then records which server answered. Callers often already
        /// hold dirEntryLock, and Monitor locks are reentrant, so the nested lock is fine.
        /// </summary>
        private void UpdateDirectoryEntry()
        {
            lock (dirEntryLock)
            {
                if (cachedDirectoryEntry != null)
                {
                    cachedDirectoryEntry.Dispose();
                }
                using (Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain)))
                {
                    using (DirectoryEntry entry = GetDirectoryEntryOfDomain(domain))
                    {
                        using (DirectorySearcher ds = new DirectorySearcher(entry))
                        {
                            ds.Filter = string.Format("(&(objectclass=user)(samaccountname={0}))", EscapeLdapFilterValue(Name));
                            SearchResult result = ds.FindOne();
                            cachedDirectoryEntry = result.GetDirectoryEntry();
                            // GetBadPwdCountFromAD compares this server name with DCName to decide
                            // whether to rebind.
                            dcNameUsedOnDirectoryEntry = cachedDirectoryEntry.Options.GetCurrentServerName();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebinds first when DCName names a different controller from the cached entry's, because
        /// badPwdCount is kept per controller and not replicated. On any failure it rebinds once
        /// and retries; a second failure propagates. A missing value counts as 0.
        /// </summary>
        internal int GetBadPwdCountFromAD()
        {
            lock (dirEntryLock)
            {
                if (!string.IsNullOrEmpty(DCName) && DCName != dcNameUsedOnDirectoryEntry)
                {
                    UpdateDirectoryEntry();
                }

                var prop = "badPwdCount";

                try
                {
                    // Passing just this attribute re-reads it from the server instead of using the
                    // value loaded when the entry was bound.
                    DirectoryEntry.RefreshCache(new[] { prop });
                    var p = DirectoryEntry.Properties[prop];
                    if (p.Value == null)
                    {
                        return 0;
                    }
                    return (int)p[0];
                }
                catch
                {
                    UpdateDirectoryEntry();
                    DirectoryEntry.RefreshCache(new[] { prop });
                    var p = DirectoryEntry.Properties[prop];
                    if (p.Value == null)
                    {
                        return 0;
                    }
                    return (int)p[0];
                }
            }

        }

        /// <summary>
        /// Prefers the live directory value. If reading it throws, it falls back to counting the
        /// items held for this SID.
        /// </summary>
        private int CalculateBadPwdCount()
        {
            try
            {
                return GetBadPwdCountFromAD();
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Extended, "Failed to get badPwdCount from AD for {0}, calculating from BadPwdCount(string). Exception: {1}", Sid.Value, e.ToString());
                return CalculateBadPwdCount(Sid.Value);
            }
        }

        /// <summary>
        /// Counts the items ILManager returns for this SID in two groups: those whose DCName IsPDC
        /// reports as the PDC, and all the rest. The larger of the two counts wins. The predicate p
        /// selects which side of IsPDC is counted.
        /// </summary>
        private int CalculateBadPwdCount(string sid)
        {
            Func<Func<bool, bool>, int> countLockoutOnPDC = p =>
                    ILManager.Instance
                        .GetILForSid(sid)
                        .Where(x => p(DCSpy.Instance.IsPDC(x.DCName)))
                        .GroupBy(x => x.DCName)
                        .Sum(x => x.Count());

            // For example, with 3 events on the PDC and 5 on
            // other DCs, the result is 5.
            int countLockoutOnPDCRes = countLockoutOnPDC(x => x);
            int countLockoutOnBDC = countLockoutOnPDC(x => !x);
            return Math.Max(countLockoutOnBDC, countLockoutOnPDCRes);
        }


        /// <summary>
        /// Binds lazily on first use. Every caller shown here goes on to use the returned entry
        /// while holding dirEntryLock, so the entry cannot be replaced or disposed under it.
        /// </summary>
        DirectoryEntry DirectoryEntry
        {
            get
            {
                lock(dirEntryLock)
                {
                    if (cachedDirectoryEntry == null)
                    {
                        UpdateDirectoryEntry();
                    }
                    return cachedDirectoryEntry;                    
                }
            }
        }

        /// <summary>
        /// Exposes the ADSI object that the late-bound helpers call into. Failures are traced with
        /// the user's full name and rethrown, so DoActionWithNativeObject can rebind and retry.
        /// </summary>
        private object NativeObject
        {
            get
            {
                try
                {
                    return DirectoryEntry.NativeObject;
                }
                catch(Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, "Trying to get native object for user {0}\n{1}", FullName, e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Sets an ADSI property by name through late binding, then calls SetInfo to write it to
        /// the directory; for example, Unlock sets IsAccountLocked to false.
        /// </summary>
        internal void SetProperty<T>(string propertyName, T value)
        {
            Action<object> change = iu =>
                {
                    iu.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, iu, new object[] { value });
                    iu.GetType().InvokeMember("SetInfo", BindingFlags.InvokeMethod, null, iu, null);
                };
            DoActionWithNativeObject(change);
        }

        /// <summary>
        /// Reads an ADSI property by name through late binding. The cast to T throws if the
        /// returned value has a different type.
        /// </summary>
        internal T GetPropertyValue<T>(string propertyName)
        {
            Func<object, T> getValue = iu => (T)iu.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, iu, null);
            return DoActionWithNativeObject(getValue);
        }

        /// <summary>
        /// Invokes an ADSI method by name and discards its return value; for example, ResetPassword
        /// calls SetPassword with the new password.
        /// </summary>
        internal void CallMethod(string methodName, params object[] args)
        {
            Func<object, object> invokeMethod = iu => iu.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, iu, args);
            DoActionWithNativeObject(invokeMethod);
        }

        /// <summary>
        /// Adapts the action to the function overload, so both share one retry path.
        /// </summary>
        void DoActionWithNativeObject(Action<object> action)
        {
            Func<object, object> asFunc = x => { action(x); return null; };
            DoActionWithNativeObject(asFunc);
        }

        /// <summary>
        /// Runs func on the native object under dirEntryLock; if it throws, the entry is rebound
        /// and func runs once more, so func must tolerate being repeated. Late-bound calls wrap
        /// failures in TargetInvocationException, so the outer catch rethrows the inner exception
        /// and callers see the directory's own error.
        /// </summary>
        T DoActionWithNativeObject<T>(Func<object, T> func)
        {
            try
            {
                lock (dirEntryLock)
                {
                    try
                    {
                        return func(NativeObject);
                    }
                    catch
                    {
                        TraceLog.Instance.TraceDebugInformation(() => "ALObj: Native object exception, recreating...");
                        UpdateDirectoryEntry();
                        return func(NativeObject);
                    }
                }                
            }
            catch(Exception e)
            {
                if(e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns the first value of attrName re-read from the server, rebinding and retrying once
        /// on failure. If the attribute is absent, the [0] index makes both attempts throw.
        /// </summary>
        internal object GetADProperty(string attrName)
        {
            lock (dirEntryLock)
            {
                try
                {
                    DirectoryEntry.RefreshCache(new[] { attrName });
                    return DirectoryEntry.Properties[attrName][0];
                }
                catch
                {
                    UpdateDirectoryEntry();
                    DirectoryEntry.RefreshCache(new[] { attrName });
                    return DirectoryEntry.Properties[attrName][0];
                }  
            }
        }
        
        /// <summary>
        /// Reads msDS-User-Account-Control-Computed, a constructed attribute that must be requested
        /// explicitly through RefreshCache, and sets isLockedOut from its lockout bit. One rebind
        /// and retry covers a stale entry. If both attempts fail, the state becomes null, meaning
        /// unknown.
        /// </summary>
        public void UpdateLockoutStatus()
        {
            lock (dirEntryLock)
            {
                var prev = isLockedOut;
                try
                {

                    string prop = "msDS-User-Account-Control-Computed";

                    try
                    {
                        DirectoryEntry.RefreshCache(new[] { prop });
                        // For example, 0x0012 has the 0x0010 bit set, so it reads as locked out.
                        var uf = (UserInfoFlags)DirectoryEntry.Properties[prop][0];
                        isLockedOut = (uf & UserInfoFlags.Lockout) == UserInfoFlags.Lockout;
                    }
                    catch
                    {
                        UpdateDirectoryEntry();
                        DirectoryEntry.RefreshCache(new[] { prop });
                        var uf = (UserInfoFlags)DirectoryEntry.Properties[prop][0];
                        isLockedOut = (uf & UserInfoFlags.Lockout) == UserInfoFlags.Lockout;
                    }

                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.AccountManagement, "{0}:\n{1}", sid.Value, e);
                    isLockedOut = null;
                }
                finally
                {
                    // Runs after failures too, so a change to or from null also raises
                    // OnStateChanged.
                    if (isLockedOut != prev)
                    {
                        prev = isLockedOut;
                        RaiseOnStateChanged();
                    }
                }
            }
        }

        object csObj; //csObj used to synchronize between the operations themselves

        /// <summary>
        /// Queues a single refresh on the thread pool that updates the bad password count first and
        /// the lockout flag second. Because of TryEnter, a refresh requested while another is
        /// running is dropped, not queued behind it.
        /// </summary>
        private void StartAsyncLockoutStatusUpdate()
        {
            // csObj is null until Init runs, for example on a default-constructed or deserialized
            // instance, so no refresh is queued then.
            if (csObj == null)
            {
                return;
            }


            ThreadPool.QueueUserWorkItem(o =>
                {
                    if (Monitor.TryEnter(csObj))
                    {
                        try
                        {
                            UpdateBadPwdCount();
                            UpdateLockoutStatus();
                        }
                        finally
                        {
                            Monitor.Exit(csObj);
                        }
                    }
                }
                );
        }

        /// <summary>
        /// Handlers are stored in the proxy field, which Init replaces, so subscriptions made
        /// before Init are lost.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> OnPwdCountChanged
        {
            add { onPwdCountChanged.Event += value; }
            remove { onPwdCountChanged.Event -= value; }
        }

        public event EventHandler<StateChangedEventArgs> OnStateChanged
        {
            add { onStateChanged.Event += value; }
            remove { onStateChanged.Event -= value; }
        }

        public event EventHandler<StateChangedEventArgs> OnOperationChanged
        {
            add { onOperationChanged.Event += value; }
            remove { onOperationChanged.Event -= value; }
        }

        private void RaiseOnPwdCountChanged()
        {
            // The proxy can be null when BadPwdCount is set during deserialization, before Init
            // has created it.
            if (onPwdCountChanged != null)
                onPwdCountChanged.RaiseEvent(this, new StateChangedEventArgs { NewState = GetAsData(false) });
        }

        /// <summary>
        /// The snapshot uses the cached lockout flag, so raising the event does not queue another
        /// refresh.
        /// </summary>
        private void RaiseOnStateChanged()
        {
            onStateChanged.RaiseEvent(this, new StateChangedEventArgs { NewState = GetAsData(false) });
        }

        private void RaiseOnOperationChanged()
        {
            onOperationChanged.RaiseEvent(this, new StateChangedEventArgs { NewState = GetAsData(false) });
        }
        

        /// <summary>
        /// Reading IsLockedOut here also queues a background refresh; its result arrives later
        /// through OnStateChanged.
        /// </summary>
        public ALObjData GetAsData()
        {
            return GetAsData(true);
        }

        private ALObjData GetAsData(bool bRefreshLockoutStatus)
        {
            // IsLockedOutStr maps null to "Unknown", true to "Locked out" and false to "Not
            // locked". FullName is resolved anew for every snapshot.
            bool? isLockedOut = bRefreshLockoutStatus ? IsLockedOut : this.isLockedOut;
            return new ALObjData
            {
                DCName = DCName,
                FullName = FullName,
                LockoutTime = LockoutTime,
                Workstation = Workstation,
                IsLockedOutStr = isLockedOut == null ? "Unknown" : isLockedOut.Value ? "Locked out" : "Not locked",
                IsLockedOut = isLockedOut,
                BadPwdCount = BadPwdCount,
                LockoutsCount = LockoutsCount,
                Sid = Sid.Value,
                CurrentOperation = CurrentOperation
            };
        }

        private string currentOperation;

        /// <summary>
        /// OnOperationChanged is raised only on a real change; assigning the same string twice is
        /// silent.
        /// </summary>
        public string CurrentOperation
        {
            get
            {
                return currentOperation;
            }
            set
            {
                if (currentOperation != value)
                {
                    currentOperation = value;
                    RaiseOnOperationChanged();
                }
            }
        }

        /// <summary>
        /// Clears the lock through ADSI, then queues a refresh so that IsLockedOutCached and
        /// OnStateChanged catch up.
        /// </summary>
        public void Unlock()
        {
            SetProperty("IsAccountLocked", false);
            StartAsyncLockoutStatusUpdate();
        }

        /// <summary>
        /// Returns the PDC role owner of the user's domain and, unlike GetDCorPDC, ignores DCName.
        /// </summary>
        private string GetPdcName()
        {
            string pdcName;

            using (var domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain)))
            using (var pdc = domain.PdcRoleOwner)
                pdcName = pdc.Name;
            
            return pdcName;
        }
        /// <summary>
        /// Goes through the same rebind-and-retry path as the other native calls.
        /// </summary>
        public void ResetPassword(string strPwdNew)
        {
            CallMethod("SetPassword", strPwdNew);
        }
        
        /// <summary>
        /// For every entry found with the user's SID, writes 0 to pwdLastSet, which requires a
        /// password change at next logon. It then rebinds to confirm the write. It throws
        /// PwdLastSetException when the account's password is set never to expire.
        /// </summary>
        public void ResetLastPwdSet()
        {

            using (Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, Domain)))
            {
                using (DirectoryEntry entry = domain.GetDirectoryEntry())
                {
                    using (DirectoryEntry src = new DirectoryEntry(entry.Path))
                    {
                        using (DirectorySearcher search = new DirectorySearcher(src, string.Format("(objectsid={0})", Sid.Value)))
                        {
                            using (var res = search.FindAll())
                            {
                                foreach (SearchResult r in res)
                                {
                                    using (var d = new DirectoryEntry(r.Path))
                                    {
                                        d.Properties["pwdLastSet"][0] = 0;
                                        d.CommitChanges();
                                    }
                                    // A fresh entry re-reads pwdLastSet from the server instead of
                                    // reusing the values just written.
                                    using (var d = new DirectoryEntry(r.Path))
                                    {
                                        IADsLargeInteger value = d.Properties["pwdLastSet"][0] as IADsLargeInteger;
                                        // pwdLastSet comes back as an IADsLargeInteger; a non-zero
                                        // value in either half means the reset did not take
                                        // effect.
                                        if (value.HighPart != 0 || value.LowPart != 0)
                                        {
                                            throw new Exception(Resources.PwdLastSetFailed);
                                        }

                                        var userAccControl = (int) d.Properties["userAccountControl"][0];
                                        var flags = (UserAccountControlFlags) userAccControl;

                                        if ((flags & UserAccountControlFlags.DONT_EXPIRE_PASSWORD)
                                            == UserAccountControlFlags.DONT_EXPIRE_PASSWORD)
                                        {
                                            throw new PwdLastSetException(Resources.
                                                                              PwdLastSetFailedDueToNeverExpiresPwd);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the cached entry. Because the cache is then null, a later directory call binds
        /// a new one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The non-disposing path touches no managed objects; it only marks the instance as
        /// disposed.
        /// </summary>
        ~ALObj()
        {
            Dispose(false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag keeps the entry from being released twice. Failures while disposing
        /// are traced, not thrown.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    try
                    {
                        if (cachedDirectoryEntry != null)
                        {
                            cachedDirectoryEntry.Dispose();
                            cachedDirectoryEntry = null;
                        }                        
                    }
                    catch (Exception e)
                    {
                        TraceLog.Instance.TraceWarning(e);
                    }
                }
            }
            disposed = true;
        }

        #endregion

        /// <summary>
        /// Bound by UpdateDirectoryEntry and read through the DirectoryEntry property, under
        /// dirEntryLock everywhere except Dispose.
        /// </summary>
        DirectoryEntry cachedDirectoryEntry;
        /// <summary>
        /// The server the cached entry was bound to, compared with DCName before badPwdCount is
        /// read.
        /// </summary>
        string dcNameUsedOnDirectoryEntry;

        internal void UpdateBadPwdCount()
        {
            // Assigning through the property raises OnPwdCountChanged when the count differs.
            BadPwdCount = CalculateBadPwdCount();
        }

        /// <summary>
        /// Returns the last known state without queuing a refresh, unlike IsLockedOut.
        /// </summary>
        public bool? IsLockedOutCached
        {
            get { return isLockedOut; }
        }

        /// <summary>
        /// Stays null until a refresh reads the state, and goes back to null whenever a read fails.
        /// </summary>
        bool? isLockedOut = null;
        private bool disposed;

    }
}
