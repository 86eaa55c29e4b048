using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    [Collection("service")]
    public class ServiceTests
    {
        const string Sid1 = "S-1-5-21-1000-2000-3000-1101";
        const string Sid2 = "S-1-5-21-1000-2000-3000-1102";
        const string Sid3 = "S-1-5-21-1000-2000-3000-1103";

        readonly RunningService service;

        public ServiceTests(RunningService service)
        {
            this.service = service;
        }

        internal class ListCallback : IALInfoCallback
        {
            public readonly List<Tuple<CollectionChangeTypes, string>> Changes = new List<Tuple<CollectionChangeTypes, string>>();
            public readonly AutoResetEvent Changed = new AutoResetEvent(false);

            public void OnCollectionChanged(CollectionChangeTypes type, ALObjData obj, int lockedCount, int notLockedCount)
            {
                lock (Changes) Changes.Add(Tuple.Create(type, obj.Sid));
                Changed.Set();
            }
        }

        /// <summary>
        /// Polls once a second: under Mono the service's queued work waits for a pool thread
        /// until its calls pause.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 30 && !condition(); i++)
                Thread.Sleep(1000);
            return condition();
        }

        [Fact]
        public void AccountListIsLoadedTakenAndChangedWithCallbacks()
        {
            var callback = new ListCallback();
            // The console's own proxy, as its main window's list uses it.
            var list = Clients.ConsoleClient<ALInfoClient>(callback);
            list.SubscribeOnALInfo();
            Assert.True(WaitFor(() => list.UnlockedCount() + list.LockedCount() == 3));
            // A new subscriber is sent every account, as the console's list builds itself.
            Assert.True(WaitFor(() => { lock (callback.Changes) return callback.Changes.Count(c => c.Item1 == CollectionChangeTypes.Modify) >= 3; }));

            Assert.True(list.Contains(Sid2));
            Assert.False(list.Contains("S-1-5-21-1000-2000-3000-9999"));

            ALObjTransferModel all = list.GetAllObjects(true, true);
            Assert.Equal(new[] { Sid1, Sid2, Sid3 }, all.Objects.Select(x => x.Sid).OrderBy(x => x).ToArray());
            Assert.Empty(list.GetAllObjects(false, false).Objects);

            ALObjTransferModel page = list.TakeALObjects(1, 1, true, true, "");
            Assert.Single(page.Objects);
            Assert.Equal(3, page.TotalCount);
            // No account's lockout state could be read, so none is in the locked view.
            Assert.Equal(0, list.TakeALObjects(0, 10, true, false, "").TotalCount);
            Assert.Equal(3, list.TakeALObjects(0, 10, false, true, "").TotalCount);

            list.RemoveALObj(Sid3);
            Assert.False(list.Contains(Sid3));
            Assert.True(WaitFor(() => { lock (callback.Changes) return callback.Changes.Any(c => c.Item1 == CollectionChangeTypes.Remove && c.Item2 == Sid3); }));
        }

        [Fact]
        public void SettingsAreKeptAndReset()
        {
            var settings = Clients.Create<ISettingsManager>();
            Assert.True(settings.AddManagedObject(ManagedObjectTypes.DC, "dc1.corp.test"));
            Assert.Contains(settings.GetManagedObjects(), m => m.Name == "dc1.corp.test" && m.Kind == ManagedObjectTypes.DC);
            Assert.True(settings.WasSetup());
            Assert.True(settings.RemoveManagedObject(ManagedObjectTypes.DC, "dc1.corp.test"));
            Assert.DoesNotContain(settings.GetManagedObjects(), m => m.Name == "dc1.corp.test");
            Assert.True(settings.ResetSettings(new List<ManagedObject> { new ManagedObject { Kind = ManagedObjectTypes.DC, Name = "dc2.corp.test" } }));
            Assert.Equal(new[] { "dc2.corp.test" }, settings.GetManagedObjects().Select(m => m.Name));

            var notifications = settings.GetNotificationsSettings();
            notifications.IsEnabled = true;
            notifications.SMTPServer = "127.0.0.1";
            notifications.SMTPPort = 2525;
            notifications.Emails = new List<string> { "helpdesk@corp.test" };
            settings.SetNotificationsSettings(notifications);
            var read = settings.GetNotificationsSettings();
            Assert.True(read.IsEnabled);
            Assert.Equal(2525, read.SMTPPort);
            Assert.Equal(new[] { "helpdesk@corp.test" }, read.Emails);
            Assert.True(File.Exists(Path.Combine(service.Dir, "settings.xml")));
        }

        [Fact]
        public void SecurityEntitiesAreAddedChangedAndRemovedByRole()
        {
            var security = Clients.Create<ISecuritySettings>();
            var operator1 = new SecurityEntity { Role = "HelpDeskOperators", Sid = "S-1-5-21-1000-2000-3000-1201" };
            var admin = new SecurityEntity { Role = "Administrators", Sid = "S-1-5-21-1000-2000-3000-1202" };
            security.AddEntity(operator1);
            Assert.Contains(security.GetEntitiesByRole("HelpDeskOperators"), e => e.Sid == operator1.Sid);
            Assert.DoesNotContain(security.GetEntitiesByRole("Administrators"), e => e.Sid == operator1.Sid);

            security.ChangeSecurityEntities(new List<SecurityEntityChanging>
            {
                new SecurityEntityChanging { ChangeType = CollectionChangeTypes.Remove, Entity = operator1 },
                new SecurityEntityChanging { ChangeType = CollectionChangeTypes.Add, Entity = admin },
            });
            // The service applies the changes on a thread of its own, removals first.
            Assert.True(WaitFor(() => security.GetEntitiesByRole("Administrators").Any(e => e.Sid == admin.Sid)));
            Assert.DoesNotContain(security.GetEntities(), e => e.Sid == operator1.Sid);

            security.RemoveEntity(admin);
            Assert.DoesNotContain(security.GetEntities(), e => e.Sid == admin.Sid);
        }

        [Fact]
        public void PrintLogWritesTheUserLog()
        {
            var log = Clients.Create<ITasksAuditLog>(new SessionCallback());
            log.PrintLog("examined by the test");
            string file = Path.Combine(service.Dir, "userlog.log");
            Assert.True(WaitFor(() => File.Exists(file) && File.ReadAllText(file).Contains("examined by the test")));
        }

        [Fact]
        public void ManagedDomainControllerIsMonitoredWithItsConnectionState()
        {
            var callback = new ServersCallback();
            var servers = Clients.Create<IMonitoredServersList>(callback);
            servers.SubscribeOnMonitoredServers();
            Assert.True(Clients.Create<ISettingsManager>().AddManagedObject(ManagedObjectTypes.DC, "dc3.corp.test"));
            // dc3.corp.test is not this machine, so netapi32's stand-in can't reach it: the state says so.
            Assert.True(WaitFor(() => servers.GetMonitoredServers().Any(m => m.Name == "dc3.corp.test" && m.ConnectionState == ConnectionStates.Error && m.ConnectionStateError != "")));
            Assert.True(WaitFor(() => { lock (callback.Added) return callback.Added.Contains("dc3.corp.test"); }));
        }

        [Fact]
        public void RoleCheckedCallIsRefusedWithAFault()
        {
            // Without a Windows identity the role check fails; the client hears so at once.
            var started = DateTime.UtcNow;
            Assert.ThrowsAny<System.ServiceModel.FaultException>(() => Clients.Create<ISecuritySettings>().CheckProgramAccess());
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(15));
        }

        [Fact]
        public void SidsResolveToNamesOrStayAsTheyAre()
        {
            var utils = Clients.Create<IUtilsService>();
            Assert.Equal(@"BUILTIN\Administrators", utils.ResolveSID("S-1-5-32-544"));
            Assert.Equal("not-a-sid", utils.ResolveSID("not-a-sid"));
        }

        class ServersCallback : IMonitoredServersListCallback
        {
            public readonly List<string> Added = new List<string>();
            public void MonitoredServerAdded(MonitoredServerState obj) { lock (Added) Added.Add(obj.Name); }
            public void MonitoredServerRemoved(MonitoredServerState obj) { }
            public void MonitoredServerModify(MonitoredServerState obj) { }
            public void MonitoredServerStateChanged(MonitoredServerState obj) { }
        }

        [Fact]
        public void UnlockTaskEndsInASessionElement()
        {
            // The directory that would unlock the account is not here: the task ends in error.
            Clients.Create<IScheduler>().AddTask(TaskTypes.Unlock, Sid1, string.Empty);
            var log = Clients.Create<ITasksAuditLog>(new SessionCallback());
            Assert.True(WaitFor(() => log.GetSessionElements(Sid1).Any(e => e.Type == TaskTypes.Unlock && e.Status == TaskStatuses.Error)));
        }

        internal class SessionCallback : ITasksAuditLogCallback
        {
            public readonly List<SessionElemData> Elements = new List<SessionElemData>();
            public void OnSessionElementChanged(SessionElemData elem, SessionChangeTypes changeType) { lock (Elements) Elements.Add(elem); }
        }
    }
}
