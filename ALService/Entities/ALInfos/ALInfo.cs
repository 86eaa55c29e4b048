/*
 * Keeps a process-wide collection of ALObj entries keyed by SID, persists it as a DataContract XML
 * array next to the executable, and serves it to WCF clients and subscribers. Entries come in by
 * SID, account name or LDAP path, singly or as a binary-serialized string array, and leave the
 * same ways. The ALObjs dictionary is the shared state, and most readers and writers lock on the
 * dictionary object itself. Adds, removals and per-object state or password-count events are
 * forwarded to subscribers through the base class Raise methods. A callback also carries the
 * current locked and unlocked counts. Reads support filtering, regex name matching, sorting and
 * paging, and FindALObjects queries the global catalog for accounts not yet in the collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Security.AccessControl;
using System.ServiceModel;
using System.Text;
using System.Threading;
using ALService.Entities.ALInfos;
using ALService.EventWatch;
using ALService.Infrastructure;
using ALService.Tasks;
using System.Text.RegularExpressions;

namespace ALService.Entities.ALInfos
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    class ALInfo : SubscribableCollection<IALInfoCallback, ALObjData>, IALInfo, ISubscribable, IALInfoStream
    {
        #region Fields & Properties

        /// <summary>
        /// Full path of the live data file, built in the static constructor from the application
        /// base directory.
        /// </summary>
        static readonly string strDataFile;
        /// <summary>
        /// Temporary file that Save writes first, before it replaces the live file.
        /// </summary>
        static readonly string newFileName;

        /// <summary>
        /// Keyed by SecurityIdentifier, so a SID can appear only once. Most code locks on this
        /// dictionary instance before touching it.
        /// </summary>
        readonly Dictionary<SecurityIdentifier, ALObj> ALObjs = new Dictionary<SecurityIdentifier, ALObj>();

        /// <summary>
        /// Signalled nowhere in the code shown; SendingLoop waits on it with flushTimeout as the
        /// upper bound.
        /// </summary>
        AutoResetEvent evFlush = new AutoResetEvent(false);
        SendingQueue changes = new SendingQueue();
        TimeSpan flushTimeout = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// Runs the queued single-SID removals from the public RemoveALObj after that call has
        /// returned.
        /// </summary>
        RunningQueue queue = new RunningQueue();

        public static ALInfo Instance { get; private set; }

        private ALInfo() { }
        
        #endregion

        #region STATIC CTOR

        /// <summary>
        /// Runs once per AppDomain. It fixes both file paths and creates the single Instance, which
        /// the private constructor keeps from being created anywhere else.
        /// </summary>
        static ALInfo()
        {
            // Path.GetDirectoryName on BaseDirectory, which ends with a separator, yields that
            // directory itself, so the file sits beside the executable.
            strDataFile = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "alinfo.xml");
            newFileName = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "~alinfo.xml");
            Instance = new ALInfo();
        }

        #endregion

        #region LOAD & SAVE DATA

        /// <summary>
        /// Any failure is logged and swallowed, so a caller cannot tell whether the write
        /// succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                // Holding the lock keeps the array snapshot and the file swap together, so two
                // concurrent saves cannot interleave their temp-file writes. AddALObj calls this
                // while already holding the same lock, which is allowed because Monitor locks are
                // reentrant.
                lock (ALObjs)
                {
                    var arData = ALObjs.Values.ToArray();
                    
                    // The full array is written to the temp file first; the live file is deleted
                    // and replaced only after serialization has finished.
                    using (var fs = File.Create(newFileName))
                    {
                        var dcs = new DataContractSerializer(arData.GetType());
                        dcs.WriteObject(fs, arData);
                    }

                    if (File.Exists(strDataFile))
                        File.Delete(strDataFile);

                    File.Move(newFileName, strDataFile);
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
            }
        }

        /// <summary>
        /// Meant for startup. It does not clear existing entries, so a SID that is already in the
        /// dictionary makes Add throw, and that exception is logged and rethrown.
        /// </summary>
        public void Load()
        {
            try
            {
                if (!File.Exists(strDataFile))
                    return;

                ALObj[] arALObjs = null;
                
                // If the file cannot be read as ALObj[], it is renamed to the ".b" name, replacing
                // any earlier one. The method then returns with the collection left as it was, so
                // the next Save starts a fresh file.
                try
                {
                    using (var fs = File.OpenRead(strDataFile))
                    {
                        var dcs = new DataContractSerializer(typeof(ALObj[]));
                        arALObjs = dcs.ReadObject(fs) as ALObj[];
                    }
                }
                catch
                {
                    try
                    {
                        var secondFile = strDataFile + ".b";
                        if (File.Exists(secondFile))
                            File.Delete(secondFile);

                        File.Move(strDataFile, secondFile);

                        TraceLog.Instance.TraceError(TraceSubsystem.Core, "Bad file format, old file renamed to {0}", secondFile);
                        return;
                    }
                    catch (Exception ex)
                    {
                        TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
                        return;
                    }
                }

                if (arALObjs == null)
                    return;

                // Each loaded object is initialised and wired to the same handlers AddALObj uses
                // before subscribers hear about it. Entries added before a failing one stay in the
                // dictionary.
                foreach (var obj in arALObjs)
                {
                    obj.Init();
                    obj.OnStateChanged += ObjStateChanged;
                    obj.OnOperationChanged += ObjStateChanged;
                    lock (ALObjs)
                        ALObjs.Add(obj.Sid, obj);

                    RaiseOnElementAdded(obj.GetAsData());

                    obj.OnPwdCountChanged += PwdCountChanged;
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
                throw;
            }
        }

        #endregion

        void PwdCountChanged(object sender, StateChangedEventArgs e)
        {
            RaiseOnElementModified(e.NewState);
        }

        void ObjStateChanged(object sender, StateChangedEventArgs e)
        {
            RaiseOnElementModified(e.NewState);
        }

        #region PLATFORMCOMMUNICATION (WCF COMMUNICATIONS 4 SUBSCRIBERS)
        
        /// <summary>
        /// Blocks on evFlush for at most flushTimeout (500 ms) per pass and repeats forever; the
        /// loop body does nothing else.
        /// </summary>
        void SendingLoop()
        {
            while (true)
            {
                evFlush.WaitOne(flushTimeout);
            }
        }

        #endregion

        /// <summary>
        /// Reads the dictionary without taking the lock.
        /// </summary>
        public bool Contains(Func<ALObj, bool> predicate)
        {
            return ALObjs.Values.Any(predicate);
        }

        /// <summary>
        /// The returned delegate calls LockedCount and UnlockedCount each time it runs, so every
        /// subscriber callback carries the counts as they are at the moment of sending.
        /// </summary>
        public override Action<IALInfoCallback, ALObjData> ChooseCollectionChange(CollectionChangeTypes type)
        {
            return (s, obj) => s.OnCollectionChanged(type, obj, LockedCount(), UnlockedCount());
        }

        #region Add methods

        /// <summary>
        /// Add user to ALObj list
        /// </summary>
        /// <param name="obj">ALObj</param>
        private ALObj AddALObj(ALObj obj, bool raiseEvent = true, bool save = true)
        {
            // For a new SID, the passed object is stored and subscribed to its three events. For a
            // known SID, the stored object is kept and returned, and the passed one is neither
            // stored nor subscribed.
            ALObj addedObj;
            lock (ALObjs)
            {
                if (!ALObjs.ContainsKey(obj.Sid))
                {
                    if(raiseEvent)
                        RaiseOnElementAdded(obj.GetAsData());
                    obj.OnStateChanged += ObjStateChanged;
                    obj.OnPwdCountChanged += PwdCountChanged;
                    obj.OnOperationChanged += ObjStateChanged;
                    this.ALObjs[obj.Sid] = obj;
                    addedObj = obj;
                }
                else
                {
                    // A repeated add is reported as a modification of the stored object, not as a
                    // second add.
                    if(raiseEvent)
                        RaiseOnElementModified(ALObjs[obj.Sid].GetAsData());
                    addedObj = ALObjs[obj.Sid];
                }

                // Batch callers pass save=false and save once at the end instead of rewriting the
                // file for every entry.
                if(save)
                    Save();

                return addedObj;
            }
        }

        /// <summary>
        /// Get ALObj from collection or create using ALObjs SID, then insert into collection
        /// </summary>
        /// <param name="sidALObj">ALObjs' SID</param>
        /// <returns>ALObj, inserted into collection</returns>
        public ALObj GetOrAddALObjBySID(string sidALObj)
        {
            // The existence check runs without the lock. If another thread adds the same SID in
            // between, AddALObj's locked check returns the stored object, so no duplicate is
            // created.
            var securityID = new SecurityIdentifier(sidALObj);
            if (!ALObjs.ContainsKey(securityID))
                return AddALObjBySID(sidALObj);

            return ALObjs[securityID];
        }

        /// <summary>
        /// Add user to ALObj collection using ALObj's SID
        /// </summary>
        /// <param name="sidALObj">ALObj's SID</param>
        public ALObj AddALObjBySID(string sidALObj)
        {
            try
            {
                // A malformed SID string makes the SecurityIdentifier constructor throw; the error
                // is logged with the input and rethrown to the caller.
                return AddALObj(new ALObj(new SecurityIdentifier(sidALObj)));
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, "sidALObj: {0}\n{1}", sidALObj, e);
                throw;
            }
        }

        /// <summary>
        /// Add user to ALObj collection using ALObj's LDAP path
        /// </summary>
        /// <param name="ldapALObj">ALObj's LDAP path</param>
        public void AddALObjByLDAPPath(string ldapALObj)
        {
            AddALObjByLDAPPath(ldapALObj, true);
        }
        /// <summary>
        /// oneEntity switches both the subscriber event and the save, so the batch path gets
        /// neither and handles them itself.
        /// </summary>
        private ALObj AddALObjByLDAPPath(string ldapALObj, bool oneEntity)
        {
            try
            {
                var sid = ALObj.GetSidByLdapPath(ldapALObj);

                var objNew = new ALObj(sid);
                // A failure to resolve the domain only logs a warning; the entry is still added,
                // with DomainFQDN left unset.
                try
                {
                    objNew.DomainFQDN = ALObj.GetFQDNFromLdapPath(ldapALObj);
                }
                catch (Exception exFQDN)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core,
                        "Adding user by ldap path ({0}). Domain finding failed: {1}", ldapALObj, exFQDN.ToString());
                }

                return AddALObj(objNew, oneEntity, oneEntity);
            }
            catch(Exception exGlobal)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, "ldapALObj: {0}\n{1}", ldapALObj, exGlobal);
                throw;
            }
        }

        /// <summary>
        /// The work runs on a background thread that is joined at once, so the caller waits until
        /// every path has been processed. A single Save then follows.
        /// </summary>
        private void AddALObjsByLDAPPath(string[] paths)
        {
            var th = new Thread(() =>
                {
                    // Select is lazy. The ToList below is what actually adds the entries, and an
                    // Added event is raised for each returned object, including ones whose SID was
                    // already present.
                    var objects = paths
                        .ToList().Select(x => AddALObjByLDAPPath(x, false))
                        .Where(x => x != null);

                    objects.ToList().ForEach(x => RaiseOnElementAdded(x.GetAsData()));
                }) { IsBackground = true };

            th.Start();
            th.Join();

            Save();
        }

        /// <summary>
        /// Add ALObj to ALObj collection using ALObj's name in the next formats: "0" domain\\username, "1" username@domain
        /// </summary>
        /// <param name="upnALObj">ALObj's name</param>
        public void AddALObjByName(string upnALObj)
        {
            try
            {
                var sid = new NTAccount(upnALObj).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                AddALObj(new ALObj(sid));
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, "upnALObj: {0}\n{1}", upnALObj, e);
                throw;
            }
        }

        #endregion

        #region Remove methods

        /// <summary>
        /// Remove ALObj from collection using ALObj's SID (internal method used for simultaneous ALObj collection removing)
        /// </summary>
        /// <param name="sidALObj">ALObj's SID</param>
        /// <param name="oneEntity">in case true collection will be saved and event call back</param>
        private ALObjData RemoveALObj(string sidALObj, bool oneEntity)
        {
            // Returns null when the SID string is malformed or not in the collection, and both
            // cases are only logged as warnings. On success it returns data carrying just the Sid.
            try
            {
                var data = new ALObjData { Sid = sidALObj };
                lock (ALObjs)
                {
                    if (!ALObjs.ContainsKey(new SecurityIdentifier(sidALObj)))
                    {
                        TraceLog.Instance.TraceWarning(TraceSubsystem.Core,
                            "Request to remove none existing entry ({0}) from alobjs list",
                            sidALObj);
                        return null;
                    }

                    // The related entries in ILManager and SessionManager are removed while the
                    // lock is still held, whether or not oneEntity is set.
                    ALObjs.Remove(new SecurityIdentifier(sidALObj));
                    if (oneEntity)
                    {
                        RaiseOnElementRemoved(data);
                        // The save runs on a pool thread. Save takes the same lock, so it waits
                        // until this removal has released it.
                        ThreadPool.QueueUserWorkItem(x => Save());
                    }

                    ILManager.Instance.Remove(new SecurityIdentifier(sidALObj));
                    SessionManager.Instance.RemoveSidElems(new SecurityIdentifier(sidALObj));
                    return data;
                }
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, "oALObj: {0}\n{1}", sidALObj, e);
                return null;
            }
        }

        /// <summary>
        /// Remove ALObj from collection using ALObj's SID in back 
        /// </summary>
        /// <param name="sidALObj">ALObj's SID</param>
        public void RemoveALObj(string sidALObj)
        {
            try
            {
                // Returns as soon as the removal is queued, so callers learn nothing about whether
                // the SID existed.
                queue.Enqueue(() =>
                    {
                        RemoveALObj(sidALObj, true);
                    });
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, "sidALObj: {0}\n{1}", sidALObj, e);
            }
        }
        
        #endregion

        /// <summary>
        /// Get ALObj using SID
        /// </summary>
        /// <param name="sid">ALObj's SecurityIdentifier</param>
        /// <returns>ALObj when exist in collection or null</returns>
        public ALObj GetALObj(SecurityIdentifier sid)
        {
            try
            {
                // Reads the dictionary without the lock and returns null for an unknown SID.
                return !ALObjs.ContainsKey(sid) ? null : ALObjs[sid];
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, "Sid: {0}\n{1}", sid.Value, e);
                throw;
            }
        }

        /// <summary>
        /// Get ALObjData array, may contains all users, locked or unlocked
        /// </summary>
        /// <param name="from">Skip elements</param>
        /// <param name="count">Take elements</param>
        /// <param name="locked">Return locked users</param>
        /// <param name="notlocked">Return unlocked users</param>
        /// <param name="criteria">Name filter</param>
        /// <returns>ALObjData array</returns>
        public ALObjTransferModel TakeALObjects(int from, int count,
            bool locked, bool notlocked, string criteria)
        {
            return TakeALObjects(from, count, locked, notlocked, criteria, null);
        }

        /// <summary>
        /// Worked filter: locked=true, notlocked=false keeps only entries whose IsLockedOut is
        /// true. false/true keeps false and null. true/true keeps everything. false/false keeps
        /// nothing, because the middle clause fails.
        /// </summary>
        public ALObjTransferModel TakeALObjects(int from, int count,
            bool locked, bool notlocked, string criteria, IComparer<ALObjData> comparer)
        {
            try
            {
                IEnumerable<ALObjData> objsData;
                lock (ALObjs)
                {
                    objsData = (
                        from x in ALObjs.Values
                        where ((x.IsLockedOut == locked) || (!x.IsLockedOut == notlocked) || (x.IsLockedOut == null && notlocked)) &&
                                (locked != notlocked || locked) &&
                                System.Text.RegularExpressions.Regex.IsMatch(x.FullName, criteria ,RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1))
                        select x.GetAsData())
                        .ToList();
                }

                // The cast works because the query above ended in ToList. Sorting happens before
                // paging, so from and count index into the sorted order.
                if(comparer != null)
                    ((List<ALObjData>)objsData).Sort(comparer);

                // The second argument is the total number of filtered matches, not the page size.
                // For example, 30 matches with from=20 and count=25 give 10 items and a total of
                // 30.
                return new ALObjTransferModel(objsData.Skip(from).Take(count).ToArray(), objsData.Count());
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
                return null;
            }
        }
        /// <summary>
        /// A new subscription is answered by replaying every current entry as a Modify change,
        /// built from a snapshot taken under the lock.
        /// </summary>
        protected override void DoSubscribe()
        {
            lock (ALObjs)
                ALObjs.Values.ToList().ForEach(obj => RaiseOnCollectionChangedCallbacks(CollectionChangeTypes.Modify, obj.GetAsData()));
        }

        #region Internal methods

        /// <summary>
        /// Lets BinaryFormatter bind only string and string[]; any other type name in the stream
        /// throws SerializationException, which the callers below catch and log.
        /// </summary>
        sealed class StringArrayBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName || typeName == typeof(string).FullName)
                    return typeof(string).Assembly.GetType(typeName);

                throw new SerializationException("Unexpected type in stream: " + typeName);
            }
        }

        /// <summary>
        /// AddALObjects API method
        /// </summary>
        /// <param name="stream">SID's stream</param>
        [OperationBehavior(AutoDisposeParameters = true)]
        public void AddALObjects(Stream stream)
        {
            // Blocks until all paths have been added and saved. Errors are logged, not returned to
            // the client.
            try
            {
                var format = new BinaryFormatter { Binder = new StringArrayBinder() };
                var entitiesToAdd = (string[])format.Deserialize(stream);
                AddALObjsByLDAPPath(entitiesToAdd);
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
            }
        }


        /// <summary>
        /// RemoveALObjects API method
        /// </summary>
        /// <param name="stream">ALObjs' SID's stream</param>
        [OperationBehavior(AutoDisposeParameters = true)]
        public void RemoveALObjects(Stream stream)
        {
            try
            {
                // The stream is read here, before the operation disposes it; the removal runs on a
                // pool thread after this method returns. An exception there is not caught by the
                // catch block below.
                var format = new BinaryFormatter { Binder = new StringArrayBinder() };
                var deserialized = (string[])format.Deserialize(stream);
                ThreadPool.QueueUserWorkItem(o =>
                    {
                        // Removals that return null (malformed or unknown SIDs) are dropped. The
                        // Removed events are raised only after every removal has finished, and
                        // then the file is saved once.
                        deserialized
                            .Select(x => RemoveALObj(x, false)).Where(x => x != null)
                            .ToList().ForEach(x => RaiseOnElementRemoved(x));
                        
                        Save();
                    });
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
            }
        }

        #endregion

        #region Find handlers

        /// <summary>
        /// Escapes backslash, parentheses and NUL as LDAP filter hex escapes; backslash goes first
        /// so the escapes added afterwards are not escaped again.
        /// </summary>
        static string EscapeFilterValue(string value)
        {
            return value.Replace("\\", "\\5c").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        static string GetFilter(string path)
        {
            var parts = path.Split('\\').Select(EscapeFilterValue).ToArray();
            var upnPattern = new StringBuilder("*");
            var samAccountNamePattern = parts.Length == 2 ? parts[1] + "*" : "*" + parts[0] + "*";

            if (parts.Length == 1)
            {
                upnPattern.Append(parts[0] + "*");
            }

            if (parts.Length == 2)
            {
                upnPattern.Insert(0, parts[1]).Append("@" + parts[0] + ".*");
            }

            var strFormat = "(&(objectclass=user)(|(samaccountname={0})(userprincipalname={1})))";

            return string.Format(strFormat, samAccountNamePattern, upnPattern);
        }

        /// <summary>
        /// Searches the whole forest through a global catalog, not the local collection. Any
        /// failure yields an empty result with a total of 0.
        /// </summary>
        public ALObjTransferModel FindALObjects(string name, int from, int count)
        {
            var list = new List<ALObjData>();
            try
            {
                using (var adsSearcher = Forest.GetCurrentForest().FindGlobalCatalog().GetDirectorySearcher())
                {
                    adsSearcher.Filter = GetFilter(name);
                    adsSearcher.PropertiesToLoad.AddRange(new[] { "objectsid" });
                    // A non-zero PageSize makes FindAll return every match in pages, capped here
                    // at 1000 per page. The list therefore holds all matches, and from and count
                    // are applied afterwards.
                    adsSearcher.PageSize = from + count;
                    if (adsSearcher.PageSize > 1000)
                        adsSearcher.PageSize = 1000;

                    
                    using (SearchResultCollection results = adsSearcher.FindAll())
                    {
                        foreach (SearchResult result in results)
                        {
                            // Each temporary ALObj exists only to build its data and is disposed
                            // straight away; none is added to the collection.
                            using (var alObj = new ALObj(new SecurityIdentifier((byte[])result.Properties["objectsid"][0], 0)))
                                list.Add(alObj.GetAsData());
                        }
                    }
                    
                    return new ALObjTransferModel(list.Skip(from).Take(count).ToArray(), list.Count());
                }
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
                return new ALObjTransferModel(new ALObjData[0], 0);
            }
        }

        #endregion

        public int ALObjsCount()
        {
            int count;
            lock (ALObjs)
                count = ALObjs.Count;
            return count;
        }

        #region Internal methods

        /// <summary>
        /// Copies the values under the lock and runs the predicate outside it, so a slow predicate
        /// does not block writers.
        /// </summary>
        private int Counter(Func<ALObj, bool> predicate)
        {
            ALObj[] entitiesCopy;
            lock (ALObjs)
                entitiesCopy = ALObjs.Values.ToArray();

            return entitiesCopy.Where(predicate).Count();
        }


        /// <summary>
        /// Add callback channel with 
        /// </summary>
        public void SubscribeOnALInfo()
        {
            Subscribe();
        }

        /// <summary>
        /// Return locked users count
        /// </summary>
        /// <returns>Locked users count</returns>
        public int LockedCount()
        {
            int count;
            lock (ALObjs)
            {
                // Uses the cached lock flag, and a null flag counts as not locked. So LockedCount
                // plus UnlockedCount always equals the number of entries at the time each is read.
                count =
                    ALObjs.Count(x => (x.Value.IsLockedOutCached ?? false) == true);
            }

            return count;
        }

        /// <summary>
        /// Return unlocked users count
        /// </summary>
        /// <returns>Unlocked users count</returns>
        public int UnlockedCount()
        {
            int count;
            lock (ALObjs)
            {
                count =
                   ALObjs.Count(x => (x.Value.IsLockedOutCached ?? false) == false);
            }

            return count;
        }

        #endregion

        /// <summary>
        /// A SID string that cannot be parsed is logged and reported as contained (true).
        /// </summary>
        public bool Contains(string sid)
        {
            try
            {
                return ALObjs.ContainsKey(new SecurityIdentifier(sid));
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Network, e);
                return true;
            }
        }

        public SecurityIdentifier GetSidByFullName(string fullname)
        {
            try
            {
                Dictionary<string, SecurityIdentifier> dic;
                lock (ALObjs)
                {
                    // Names are matched case-insensitively. Two entries whose full names differ
                    // only by case make ToDictionary throw, and the catch then returns null.
                    dic = ALObjs.ToDictionary(x => x.Value.FullName, x => x.Key, StringComparer.InvariantCultureIgnoreCase);
                }

                if (dic.ContainsKey(fullname))
                    return dic[fullname];

                // If the name is not in the collection, the directory is asked; an unmapped name
                // ends in the catch and returns null.
                return new NTAccount(fullname).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
                return null;
            }
        }

        /// <summary>
        /// Falls back to returning the input unchanged when it is not a valid SID or cannot be
        /// translated, so callers always get a displayable string.
        /// </summary>
        public string ResolveSID(string sid)
        {
            try
            {
                var sec = new SecurityIdentifier(sid);
                Dictionary<SecurityIdentifier, ALObj> dic;
                lock (ALObjs)
                {
                    dic = ALObjs.ToDictionary(x => x.Key, x => x.Value);
                }

                if (dic.ContainsKey(sec))
                    return dic[sec].FullName;

                return sec.Translate(typeof(NTAccount)).Value;
            }
            catch (ArgumentException)
            {
                return sid;
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
                return sid;
            }
        }

        #region IDataToSend

        /// <summary>
        /// The counts cover every entry, whatever the two flags are; only the returned array is
        /// filtered. Here the data's IsLockedOut is used, not the cached flag.
        /// </summary>
        public ALObjTransferModel GetAllObjects(bool locked, bool notlocked)
        {
            lock (ALObjs)
            {
                var objsData = 
                    ALObjs.Select(x => x.Value.GetAsData()).ToList();

                // The coalescing operator binds looser than ==, so this counts entries whose flag
                // is true, with null treated as false, just like the next line's inverse.
                var lockedCount = objsData.Count(x => x.IsLockedOut ?? false == true);
                var unlockedCount = objsData.Count(x => (x.IsLockedOut ?? false) == false);

                // locked=true with notlocked=false returns only entries flagged true. Both true
                // returns all entries, and both false returns an empty array.
                var users =
                    objsData.Where(x => ((x.IsLockedOut ?? false) && locked) || (!(x.IsLockedOut ?? false) && notlocked)).ToArray();

                return new ALObjTransferModel(users, lockedCount, unlockedCount);
            }
        }
        #endregion
    }
}
