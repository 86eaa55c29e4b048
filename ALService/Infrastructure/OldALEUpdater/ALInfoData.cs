/*
 * Restores the settings and lockout records of an older binary configuration from bytes kept by
 * the ConfigParser base. Parse reads one optional header, the monitored-object string, the lockout
 * objects and then the settings block, in that fixed order, and each reader consumes exactly its
 * own fields. The file version read from the header decides which optional fields are present, so
 * fields that are not needed are still read and dropped to keep the reader aligned. Monitored
 * objects are expanded last, because they are added into the Settings that the earlier steps
 * created, and site entries are expanded into domain controllers through an LDAP lookup.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Text;
using ALService.Entities.ALInfos;
using ALService.Entities.ManagedObjects;
using ALService.RemoteControl;
using ALService.Security;

namespace ALService.Infrastructure.OldALEUpdater
{
    /// <summary>
    /// class to read ALInfo.bin v. 1+ and parse decrypted bytes.
    /// </summary>
    public class ALInfoData : ConfigParser
        {
        /// <summary>
        /// Leading marker of a versioned file; when the first four bytes differ, Parse treats the
        /// data as version 0 with no header.
        /// </summary>
        readonly uint ALINFO_MAGIC = 0xA110F0B1;
        int version;

        public ALObj[] ALObjects { get; private set; }
        public Settings Settings { get; private set; }

        /// <summary>
        /// Case-insensitive comparison with surrounding whitespace ignored, so " dc " matches "dc".
        /// </summary>
        private Func<string, string, bool> equals = (x, y) => string.Compare(x.Trim(), y.Trim(), true) == 0;

        /// <summary>
        /// Values reach ManagedObject.Kind by a numeric cast in CreateObjects, so each number here
        /// must equal the matching ManagedObjectTypes value.
        /// </summary>
        private enum OldALEManagedObjectTypes
            {
            AllDomainControllers = 0,
            PDCOnly = 1,
            DC = 2,
            Site = 3
            }

        public ALInfoData(byte[] bytes) : base(bytes) { }

        /// <summary>
        /// Reads and discards one list of session records so that the reader ends up at the next
        /// lockout object.
        /// </summary>
        void SkipSessionElems(BinaryReader reader)
            {
            int ses_count = reader.ReadInt32();
            for (int i_ses = 0; i_ses < ses_count; i_ses++)
                {
                this.ReadDate(reader);
                this.ReadDate(reader);
                reader.ReadInt32();
                this.ReadString(reader);
                // Version 0 files have no second string in a session record.
                if (this.version >= 1) this.ReadString(reader);

                int prc_count = reader.ReadInt32();
                for (int i_prc = 0; i_prc < prc_count; i_prc++)
                    {
                    this.ReadDate(reader);
                    this.ReadString(reader);
                    reader.ReadInt32();
                    this.ReadString(reader);
                    this.ReadString(reader);
                    }

                int chg_count = reader.ReadInt32();
                for (int i_chg = 0; i_chg < chg_count; i_chg++)
                    {
                    this.ReadString(reader);
                    this.ReadString(reader);
                    this.ReadDate(reader);
                    }
                }
            }

        ALObj ReadALObj(BinaryReader reader)
            {
            var res = new ALObj();

            // Leading field that is read and not kept.
            reader.ReadInt32();

            res.LockoutsCount = reader.ReadInt32();
            res.LockoutTime = this.ReadDate(reader);
            res.Workstation = this.ReadString(reader);
            res.StrSid = this.ReadString(reader);
            res.DCName = this.ReadString(reader);

            if (this.version >= 2)
                {
                this.ReadString(reader);
                this.ReadString(reader);
                }

            if (this.version >= 11)
                {
                this.ReadDate(reader);
                }

            // Session data follows every object and must be consumed even though nothing from it
            // is kept.
            this.SkipSessionElems(reader);

            return res;
            }

        void ReadNotificationSettings(BinaryReader reader, NotificationsSettings notificationSettings)
            {
            // Any nonzero value counts as enabled.
            notificationSettings.IsEnabled = reader.ReadInt32() == 0 ? false : true;

            notificationSettings.SMTPPort = reader.ReadInt32();

            var webAddress = this.ReadString(reader);
            // An empty address leaves IncludeWebAddress and WebAddress as they already were.
            if (!string.IsNullOrEmpty(webAddress))
                {
                notificationSettings.IncludeWebAddress = true;
                notificationSettings.WebAddress = webAddress;
                }

            var webAddressList = this.ReadString(reader);
            if (notificationSettings.WebAddressesHistory == null) notificationSettings.WebAddressesHistory = new List<string>();
            // Entries are appended to any existing history; empty pieces are dropped, so "a;;b;"
            // adds two entries.
            webAddressList.Split(';').Where(x => !string.IsNullOrEmpty(x)).ToList().ForEach(notificationSettings.WebAddressesHistory.Add);

            var emails = this.ReadString(reader);
            // Emails is a set, so repeated addresses collapse to one.
            if (notificationSettings.Emails == null) notificationSettings.Emails = new HashSet<string>();
            var emailsList = notificationSettings.Emails;
            emails.Split(';').Where(x => !string.IsNullOrEmpty(x)).ToList().ForEach(x => emailsList.Add(x));

            // Fields added in later versions sit before the sender and server, so they must be
            // read first even though they are dropped.
            if (this.version >= 13)
                {
                this.ReadString(reader);
                this.ReadString(reader);
                this.ReadString(reader);
                this.ReadString(reader);
                }

            if (this.version >= 14)
                {
                this.ReadString(reader);
                }

            notificationSettings.FromAddress = this.ReadString(reader);
            notificationSettings.SMTPServer = this.ReadString(reader);
            }

        void ReadSecuritySettings(BinaryReader reader, List<SecurityEntity> securityEntities)
            {
            int roleCount = reader.ReadInt32();
            // Existing entities are replaced only when the file lists at least one role; with zero
            // roles they are kept.
            if (roleCount != 0)
                securityEntities.Clear();

            for (int roleIndex = 0; roleIndex < roleCount; roleIndex++)
                {
                string roleName = this.ReadString(reader);
                // Renames the role to the name used by the current security model.
                if (this.equals(roleName, "Helpdesk"))
                    {
                    roleName = "HelpDeskOperators";
                    }

                bool readitems = true;
                if (this.equals(roleName, "Self-service"))
                    {
                    readitems = false;
                    }

                int memberCount = reader.ReadInt32();
                for (int item = 0; item < memberCount; item++)
                    {
                    var sid = this.ReadString(reader);

                    var entity = new SecurityEntity();
                    entity.Role = roleName;
                    entity.Sid = sid;

                    // Self-service members are read to keep the stream aligned but are not added.
                    if (readitems)
                        {
                        securityEntities.Add(entity);
                        }
                    }
                }
            }

        void ReadMailSettings(BinaryReader reader, RemoteControlSettings listenSettings)
            {
            string smtpserver = this.ReadString(reader);

            string mailpassword = this.ReadString(reader);

            string mailaccount = this.ReadString(reader);

            string smtpserver2 = this.ReadString(reader);

            string confirmpassword = this.ReadString(reader);

            int smtpport = reader.ReadInt32();
            int messageconfirtype = reader.ReadInt32();
            bool enablealert = reader.ReadInt32() == 0 ? false : true;

            // Type 0 takes the fourth string as the server address; any other type takes the
            // first.
            var server_address = (messageconfirtype == 0) ? smtpserver2 : smtpserver;

            listenSettings.Type = (Protocol)messageconfirtype;
            listenSettings.ConfirmationPassword = confirmpassword;
            listenSettings.Port = smtpport;
            listenSettings.ServerAddress = server_address;
            listenSettings.Account = mailaccount;
            listenSettings.Password = mailpassword;
            listenSettings.IsEnabled = enablealert;

            // Reserved strings from version 3 onward, and one extra string from version 9, are
            // read and dropped.
            if (this.version >= 3)
                {
                int reserved_count = reader.ReadInt32();
                for (int i = 0; i < reserved_count; i++)
                    {
                    this.ReadString(reader);
                    }
                }

            if (this.version >= 9)
                {
                this.ReadString(reader);
                }
            }

        /// <summary>
        /// An entry has the form type;name;scope;site, so "domain;corp;PDC;" gives one PDC-only
        /// object named corp. An entry with fewer than four fields throws, and an unknown type or
        /// scope gives nothing.
        /// </summary>
        IEnumerable<ManagedObject> ParseMonitoredObject(string entry)
            {
            if (string.IsNullOrEmpty(entry)) return new List<ManagedObject>();

            var fields = entry.Split(new char[] { ';' }).ToArray();
            var type = fields[0];
            var name = fields[1];
            var domainObject = fields[2];
            var sites = fields[3];
            if (this.equals(type, "dc"))
                {
                return this.CreateObjects(name, OldALEManagedObjectTypes.DC);
                }

            if (this.equals(type, "domain"))
                {
                if (this.equals(domainObject, "PDC"))
                    {
                    return this.CreateObjects(name, OldALEManagedObjectTypes.PDCOnly);
                    }

                if (this.equals(domainObject, "all"))
                    {
                    return this.CreateObjects(name, OldALEManagedObjectTypes.AllDomainControllers);
                    }

                if (this.equals(domainObject, "sites"))
                    {
                    // The whole fourth field is used as a single site name.
                    return this.CreateObjects(sites, OldALEManagedObjectTypes.Site);
                    }
                }

            return new List<ManagedObject>();
            }

        /// <summary>
        /// Runs lazily as an iterator, so its LDAP queries run only when the caller enumerates the
        /// result.
        /// </summary>
        IEnumerable<ManagedObject> CreateObjects(string name, OldALEManagedObjectTypes type)
            {
            Func<string, OldALEManagedObjectTypes, ManagedObject> create =
                (n, t) => new ManagedObject { Kind = (ManagedObjectTypes)t, Name = n };

            if (type != OldALEManagedObjectTypes.Site)
                {
                yield return create(name, type);
                yield break;
                }

                // The site name is escaped before it goes into the filter, and the search starts
                // from the searcher's default root.
                var searcher = new DirectorySearcher($"(&(objectcategory=Site)(name={EscapeLdapFilterValue(name)}))", new[] { "distinguishedName" });
                var site = searcher.FindOne();
                
                if (site == null)
                    {
                    // A missing site is logged and contributes no objects.
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Updating, $"Site {name} not found");
                    yield break;
                    }

                var distinguishedName = (string)(site.Properties["distinguishedName"][0]);

                // Every Server object under the site becomes a DC entry named by its dNSHostName.
                var dcSearcher = new DirectorySearcher(new DirectoryEntry(distinguishedName), "(objectcategory=Server)");
                foreach (SearchResult dcSr in dcSearcher.FindAll())
                    {
                    yield return create((string) dcSr.Properties["dNSHostName"][0], OldALEManagedObjectTypes.DC);
                    }
            }

        /// <summary>
        /// Escapes the LDAP filter special characters as backslash and hex code, so "a*(b)" becomes
        /// "a\2a\28b\29"; null or empty input is returned unchanged.
        /// </summary>
        static string EscapeLdapFilterValue(string value)
            {
            if (string.IsNullOrEmpty(value)) return value;

            var sb = new StringBuilder();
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

        void FillMonitoredObjects(string monitoredObjects)
            {
            try
                {
                var manObjects = this.Settings.ManagedObjects;
                // The list is built completely before anything is added, so any entry that throws
                // leaves ManagedObjects without any of the parsed objects; the error is then only
                // logged.
                monitoredObjects
                    .Split(',')
                    .SelectMany(this.ParseMonitoredObject)
                    .ToList()
                    .ForEach(x => manObjects.Add(x));
                }
            catch (Exception ex)
                {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Updating, ex.ToString());
                }
            }

        Settings ReadSettings(BinaryReader reader)
            {
            var res = new Settings();
            var notificationSettings = res.Notifications;
            var mailSettings = res.ListenSettings;
            var securityEntities = res.SecurityEntities;

            // Tree entries of a string and two integers each are skipped.
            int tree_entries_count = reader.ReadInt32();

            for (int i = 0; i < tree_entries_count; i++)
                {
                this.ReadString(reader);
                reader.ReadInt32();
                reader.ReadInt32();
                }

            // An integer that sits before the notification block is read and not kept.
            reader.ReadInt32();
            this.ReadNotificationSettings(reader, notificationSettings);

            this.ReadSecuritySettings(reader, securityEntities);

            this.ReadMailSettings(reader, mailSettings);
            return res;
            }

        internal override void Parse()
            {
            using (var  stream = new MemoryStream(this.bytes))
                {
                using (BinaryReader reader = new BinaryReader(stream))
                    {
                    var magic = reader.ReadUInt32();
                    this.version = 0;
                    // Without the marker the reader goes back to the start, so the first bytes are
                    // read again as the monitored-object string.
                    if (magic != this.ALINFO_MAGIC)
                        {
                        stream.Seek(0, SeekOrigin.Begin);
                        }
                    else
                        {
                        this.version = reader.ReadInt32();
                        }

                    var mon_objs = this.ReadString(reader);

                    var obj_count = reader.ReadUInt32();

                    ALObjects = new ALObj[obj_count];

                    // Objects must be read in order, because each one starts where the previous
                    // one ended.
                    Enumerable.Range(0, (int) obj_count)
                        .ToList()
                        .ForEach(x => ALObjects[x] = this.ReadALObj(reader));

                    this.Settings = this.ReadSettings(reader);

                    // Must run after ReadSettings, since it adds into Settings.ManagedObjects.
                    this.FillMonitoredObjects(mon_objs);
                    }
                }
            }
        }
}
