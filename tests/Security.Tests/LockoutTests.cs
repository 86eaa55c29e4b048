using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    public class LockoutTests
    {
        const string Locked = "S-1-5-21-1000-2000-3000-1107";
        const string Admins = "S-1-5-32-544";

        [Fact]
        public void LockoutsOfAWatchedDCAreListedTracedAndMailed()
        {
            using (var mail = new MailServers())
            using (var service = RunningService.Prepared(dir =>
            {
                // The event-log watcher instead of WMI, as the README's run sets it.
                var key = Path.Combine(dir, "registry", "LocalMachine", "software", "ellavan", "ellavan user activity video recorder");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"UseWMI\" type=\"int\">0</value></values>");
            }))
            {
                var settings = Clients.Create<ISettingsManager>();
                mail.ReceiveNotificationsOf(settings);

                var callback = new ServiceTests.ListCallback();
                var list = Clients.ConsoleClient<ALInfoClient>(callback);
                list.SubscribeOnALInfo();

                // This machine plays the DC; its Security log, still empty, is the service's event-log store.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(service.Dir, "eventlog"));
                const string source = "Microsoft-Windows-Security-Auditing";
                EventLog.CreateEventSource(source, "Security");
                var servers = Clients.Create<IMonitoredServersList>(new object());
                Assert.True(settings.AddManagedObject(ManagedObjectTypes.DC, Environment.MachineName));
                Assert.True(ServiceTests.WaitFor(() => servers.GetMonitoredServers().Any(m => m.Name == Environment.MachineName && m.ConnectionState == ConnectionStates.Ok)));

                Action<long, string[]> write = (id, strings) =>
                {
                    EventLog.WriteEvent(source, new EventInstance(id, 0, EventLogEntryType.SuccessAudit), strings);
                    Thread.Sleep(1100);
                };
                // A Kerberos failure from a workstation, and one from this machine whose client-side
                // 4625 names the account and the process.
                write(4771, new[] { "jdoe", Locked, "krbtgt/CORP", "0x40810010", "0x18", "2", "::ffff:10.0.0.7", "50000" });
                write(4625, new[] { "S-1-0-0", "-", "-", "0x0", "S-1-0-0", "Administrators", "BUILTIN", "0xc000006d", "%%2313", "0xc000006a",
                                    "3", "NtLmSsp ", "NTLM", "WS-07", "-", "-", "0", "0x1f4", @"C:\Windows\System32\svchost.exe", "127.0.0.1", "0" });
                write(4771, new[] { "Administrators", Admins, "krbtgt/CORP", "0x40810010", "0x18", "2", "127.0.0.1", "50001" });
                write(4740, new[] { "jdoe", "WS-07", Locked, "S-1-5-18", "DC1$", "CORP", "0x3e7" });

                // The console hears of the account; with no directory to re-check its lockout state,
                // the service takes the lockout from the event, as its list shows.
                Assert.True(ServiceTests.WaitFor(() => { lock (callback.Changes) return callback.Changes.Any(c => c.Item2 == Locked); }));
                Func<ALObjData> account = () => list.GetAllObjects(true, true).Objects.Single(a => a.Sid == Locked);
                Assert.True(ServiceTests.WaitFor(() => account().LockoutsCount == 1 && account().Workstation == "WS-07"));
                Assert.True(ServiceTests.WaitFor(() => mail.Received().Any(m => m.Contains("X-RcptTo: helpdesk@corp.test") && m.Contains("Subject: Account Locked Out") && m.Contains("Workstation: WS-07"))));

                write(4767, new[] { "jdoe", "CORP", Locked, "S-1-5-21-1000-2000-3000-500", "admin", "CORP", "0x3e7" });
                write(4740, new[] { "jdoe", "WS-08", Locked, "S-1-5-18", "DC1$", "CORP", "0x3e7" });
                Assert.True(ServiceTests.WaitFor(() => account().LockoutsCount == 2 && account().Workstation == "WS-08"));
                Assert.True(ServiceTests.WaitFor(() => mail.Received().Length == 2));

                Assert.True(service.Stop());
                string il = File.ReadAllText(Path.Combine(service.Dir, "inv_logon.xml"));
                Assert.Contains(Locked, il);
                Assert.Contains(@"C:\Windows\System32\svchost.exe", il);
            }
        }
    }
}
