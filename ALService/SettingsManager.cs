/*
 * Singleton WCF service that keeps the program's settings in settings.xml beside the application,
 * serialized with DataContractSerializer. Reads go through GetSettings, which falls back to
 * defaults. Writes go through ModifySettings, which reads the settings, applies a delegate and
 * rewrites the whole file over an exclusive stream; csSettings serializes both within the process.
 * Managed-object calls change the in-memory ManagedObjectsList first and then persist.
 * Remote-control settings are persisted and then pushed to the MessageController.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using ALService.Contracts;
using ALService.Entities.ManagedObjects;
using ALService.Infrastructure;
using ALService.Infrastructure.OldALEUpdater;
using ALService.RemoteControl;
using ALService.Security;
using Action = System.Action;
#endregion


namespace ALService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class SettingsManager: ISettingsManager, IRemoteControlSettings
    {
    #region Members

        private static readonly string strDataFile;
        private MessageController controller = new MessageController();

        /// <summary>
        /// Raised only by ResetSettings, after the managed objects have been replaced.
        /// </summary>
        private ThreadSafetyEventProxy<EventArgs> onServersSettingsChanged = new ThreadSafetyEventProxy<EventArgs>(false);

        /// <summary>
        /// Serializes reads and rewrites of the settings file within this process; taken again,
        /// reentrantly, when ModifySettings calls GetSettings.
        /// </summary>
        private Object csSettings = new Object();

        readonly DataContractSerializer serializer = new DataContractSerializer(typeof (Settings));

        /// <summary>
        /// Keeps ResetSettings calls from interleaving their remove-all and re-add steps.
        /// </summary>
        readonly Object csReset = new Object();

        /// <summary>
        /// Keeps each persist and controller push in SetRemoteControlSettings together as one step.
        /// </summary>
        readonly Object csRemote = new Object();

    #endregion
    
    #region Constructors

        private SettingsManager()
        {
            this.ManagedObjectsList = new Entities.ManagedObjects.ManagedObjectsList();
        }

        public static SettingsManager Instance { get; private set; }

        static SettingsManager()
        {
            // BaseDirectory ends with a separator, so GetDirectoryName just trims it: "C:\App\"
            // gives "C:\App", and the file is "C:\App\settings.xml".
            strDataFile = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "settings.xml");
            Instance = new SettingsManager();
        }

        #endregion

        public void StartRemoteControl()
        {
            this.controller.ChangeSettings(this.GetSettings().ListenSettings);
        }

        public event EventHandler<EventArgs> OnServersSettingsChanged
        {
            add { this.onServersSettingsChanged.Event += value; }

            remove { this.onServersSettingsChanged.Event -= value; }
        }

        private static FileStream FileOpenSync(string strFileName, bool bShareRead)
        {
            FileStream fileStream = null;

            // Retries without delay until the open succeeds, such as while a sharing violation
            // lasts. FileNotFoundException derives from IOException, so it is rethrown first to
            // keep the IOException clause from swallowing it. OpenOrCreate creates an empty file
            // if none exists.
            while (fileStream == null)
            {
                try
                {
                    // Share reader streams
                    if (bShareRead)
                        fileStream = File.Open(strFileName, FileMode.OpenOrCreate, FileAccess.Read, FileShare.Read);
                    // Guarantie that only writer can access file
                    else
                        fileStream = File.Open(strFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (FileNotFoundException)
                {
                    throw;
                }
                catch (IOException) { }
            }

            return fileStream;
        }

        /// <summary>
        /// Falls back to default Settings when there is no file after the updater runs, or on any
        /// read or parse error unless throwOnError is set, so callers never receive null from here.
        /// </summary>
        private Settings GetSettings(bool throwOnError = false)
        {
            var updater = new Updater();

            try
            {
                lock (this.csSettings)
                {
                    // A missing file gives the updater a chance to create one; if it is still
                    // missing, defaults are returned.
                    if (!this.WasSetup())
                    {
                        updater.UpdateSettings();

                        if (!this.WasSetup())
                        {
                            return new Settings();
                        }
                    }

                    using (var stream = FileOpenSync(strDataFile, true))
                    {
                        return this.serializer.ReadObject(stream) as Settings;
                    }
                }
            }
            catch (Exception exc) when (!throwOnError)
            {
                // Reached only when throwOnError is false; otherwise the exception filter lets the
                // error reach ModifySettings, which then leaves the file alone instead of writing
                // defaults over it.
                TraceLog.Instance.TraceError(TraceSubsystem.Core, string.Format("{0}", exc));
            }

            return new Settings();
        }

        /// <summary>
        /// The settings are read before the exclusive stream opens, because GetSettings opens its
        /// own read stream on the same file. A file that cannot be read is left as it is.
        /// </summary>
        private bool ModifySettings(Action<Settings> modifier)
        {
            try
            {
                lock (this.csSettings)
                {
                    var settings = this.GetSettings(true);

                    // FileShare.None makes readers opening the file meanwhile spin in FileOpenSync
                    // until this stream closes.
                    using (var stream = FileOpenSync(strDataFile, false))
                    {
                        // The modifier runs before truncation, so one that throws leaves the file
                        // untouched.
                        modifier(settings);

                        // Truncating first keeps bytes of a longer old document from trailing the
                        // new XML.
                        stream.SetLength(0);

                        this.serializer.WriteObject(stream, settings);
                    }
                }
            }
            catch (Exception exc)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, exc);
                return false;
            }
            return true;
        }

        private bool ModifyServersSettings(Action<Settings> modifier)
        {
            return this.ModifySettings(modifier);
        }

        #region ISettingsManager implementation

        public void SetNotificationsSettings(NotificationsSettings notifySettings)
        {
            // The result of ModifySettings is not returned to the caller.
            this.ModifySettings(settings => settings.Notifications = notifySettings);
        }

        public NotificationsSettings GetNotificationsSettings()
        {
            return this.GetSettings().Notifications;
        }
        
    #endregion

        public bool WasSetup()
        {
            return File.Exists(strDataFile);
        }

        /// <summary>
        /// Builds a PDCOnly object named after the current Active Directory domain; returns null
        /// when the domain lookup throws.
        /// </summary>
        public ManagedObject DefaultManagedObject
        {
            get
            {
                try
                {
                    var domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain();
                    return new ManagedObject { Kind = ManagedObjectTypes.PDCOnly, Name = domain.Name };
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, exc);
                    return null;
                }
            }
        }

        internal void LoadManagedObjectList()
        {
            var objects = this.GetManagedObjects();

            // Each add is queued to the thread pool, so this returns before the objects exist and
            // they may be added in any order. Fresh instances carry only kind and name.
            objects.ToList().ForEach(x =>
            {
                ThreadPool.QueueUserWorkItem(
                   o => this.ManagedObjectsList.AddObject(new ManagedObject
                   {
                       Kind = x.Kind,
                       Name = x.Name
                   }));
            });
        }

        internal ManagedObjectsList ManagedObjectsList
        {
            get;
            private set;
        }

        #region IManagedObjectsManager implementation

        public ManagedObject[] GetManagedObjects()
        {
            Settings settings = this.GetSettings();

            // A missing collection yields an empty array rather than null.
            if (settings == null || settings.ManagedObjects == null)
            {
                return new ManagedObject[] { };
            }
            return settings.ManagedObjects.ToArray();
        }

        public bool AddManagedObject(ManagedObjectTypes type, string name)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "Adding object {0}", name);

            var managedObject = new ManagedObject { Kind = type, Name = name };

            // The in-memory list ignores a duplicate, but the persisted add still runs; the return
            // value reflects only the file write.
            this.ManagedObjectsList.AddObject(managedObject);

            return this.ModifyServersSettings(settings => settings.ManagedObjects.Add(managedObject));
        }

        public bool RemoveManagedObject(ManagedObjectTypes type, string name)
        {
            // The in-memory removal ignores case in the name, while the persisted one compares
            // names with ==.
            this.ManagedObjectsList.RemoveObject(type, name);

            return this.ModifyServersSettings(settings =>
                settings.ManagedObjects.RemoveWhere(x => x.Name == name && x.Kind == type));

        }

        public bool RemoveAllManagedObjects()
        {
            // The list is cleared before the file, so a failed write returns false with the
            // objects already gone from memory.
            this.ManagedObjectsList.Clear();

            return this.ModifyServersSettings(settings => settings.ManagedObjects.Clear());            
        }

        public bool ResetSettings(IEnumerable<ManagedObject> objects)
        {
            try
            {
                lock (this.csReset)
                {
                    bool result = this.RemoveAllManagedObjects();

                    // All stops at the first failed add, leaving later objects unadded; if
                    // clearing failed, nothing is added at all.
                    result = result && objects.All(x => this.AddManagedObject(x.Kind, x.Name));

                    // Raised whatever the result, unless something threw.
                    this.onServersSettingsChanged.RaiseEvent(this, EventArgs.Empty);

                    return result;
                }
            }
            catch (Exception exc)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, exc);
                return false;
            }
        }

        #endregion

        internal IEnumerable<SecurityEntity> GetSecurityEntities()
        {
            return GetSettings().SecurityEntities.AsEnumerable();
        }

        internal IEnumerable<SecurityEntity> GetSecurityEntities(string role)
        {
            // ToArray takes a snapshot; filtering by EqualRoles runs lazily when the result is
            // enumerated.
            return GetSettings().SecurityEntities.ToArray()
                .Where(x => x.EqualRoles(role));
        }

        internal bool AddSecurityEntity(SecurityEntity entity)
        {
            return ModifySettings(
                delegate(Settings settings)
                    {
                        // A duplicate, as judged by ==, leaves the collection unchanged, but the
                        // file is still rewritten and true is returned.
                        if (settings.SecurityEntities.Any(x => x == entity))
                            return;

                        settings.SecurityEntities.Add(entity);
                    }
                );
        }

        internal bool RemoveSecurityEntity(SecurityEntity entity)
        {
            return ModifySettings(
                delegate(Settings settings)
                    {
                        settings.SecurityEntities.RemoveAll(x => x == entity);
                    }
                );
        }

        public RemoteControlSettings GetRemoteControlSettings()
        {
            return GetSettings().ListenSettings;
        }

        public void SetRemoteControlSettings(RemoteControlSettings settings)
        {
            lock (csRemote)
            {
                // The result of ModifySettings is not checked; the controller receives the new
                // settings either way.
                ModifySettings(s => s.ListenSettings = settings);

                controller.ChangeSettings(settings);
            }
        }


        internal void LoadRemoteControl()
        {
            // Re-applies the stored settings, which rewrites the file and hands them to the
            // controller.
            SetRemoteControlSettings(GetRemoteControlSettings());
        }
    }
}
