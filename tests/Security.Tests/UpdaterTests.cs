using System;
using System.IO;
using System.Linq;
using System.Text;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void OldAlinfoBinBecomesSettingsAndAccounts()
        {
            using (var service = RunningService.Prepared(dir =>
            {
                File.Delete(Path.Combine(dir, "alinfo.xml"));
                File.WriteAllBytes(Path.Combine(dir, "alinfo.bin"), AlinfoBin());
            }))
            {
                var settings = Clients.Create<ISettingsManager>();
                var managed = settings.GetManagedObjects();
                Assert.Contains(managed, m => m.Name == "dc1.corp.test" && m.Kind == ManagedObjectTypes.DC);
                Assert.Contains(managed, m => m.Name == "corp.test" && m.Kind == ManagedObjectTypes.AllDomainControllers);
                var notifications = settings.GetNotificationsSettings();
                Assert.Equal(new[] { "a@corp.test", "b@corp.test" }, notifications.Emails.OrderBy(x => x));
                Assert.Equal("smtp.corp.test", notifications.SMTPServer);

                // Helpdesk is renamed; Self-service members are not taken.
                var security = Clients.Create<ISecuritySettings>();
                Assert.Contains(security.GetEntitiesByRole("HelpDeskOperators"), e => e.Sid == "S-1-5-21-1000-2000-3000-1201");
                Assert.DoesNotContain(security.GetEntities(), e => e.Sid == "S-1-5-21-1000-2000-3000-1202");

                var remote = Clients.Create<IRemoteControlSettings>().GetRemoteControlSettings();
                Assert.Equal(Protocol.POP3, remote.Type);
                Assert.Equal("pop.corp.test", remote.ServerAddress);
                Assert.Equal(110, remote.Port);

                var list = Clients.ConsoleClient<ALInfoClient>(new object());
                Assert.True(ServiceTests.WaitFor(() => list.GetAllObjects(true, true).Objects.Count == 2));
                Assert.True(list.Contains("S-1-5-21-1000-2000-3000-1301") && list.Contains("S-1-5-21-1000-2000-3000-1302"));
                Assert.False(File.Exists(Path.Combine(service.Dir, "alinfo.bin")));
            }
        }

        /// <summary>A version-14 alinfo.bin in the layout ALInfoData.Parse reads.</summary>
        static byte[] AlinfoBin()
        {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            Action<string> str = s => { w.Write((uint)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); };
            w.Write(0xA110F0B1); w.Write(14);
            str("dc;dc1.corp.test;;,domain;corp.test;all;");
            w.Write(2u);
            foreach (var sid in new[] { "S-1-5-21-1000-2000-3000-1301", "S-1-5-21-1000-2000-3000-1302" })
            {
                w.Write(0); w.Write(1); w.Write(DateTime.UtcNow.ToOADate());
                str("WS1"); str(sid); str("dc1"); str(""); str(""); w.Write(DateTime.UtcNow.ToOADate());
                w.Write(1);                                     // one session with one process
                w.Write(0.0); w.Write(0.0); w.Write(0); str("unlock"); str("");
                w.Write(1); w.Write(0.0); str("PC1"); w.Write(4); str("svchost.exe"); str("Spooler");
                w.Write(0);                                     // changes
            }
            w.Write(0); w.Write(0);                             // tree entries, reserved
            w.Write(1); w.Write(25); str(""); str(""); str("a@corp.test;b@corp.test");
            str(""); str(""); str(""); str(""); str("");       // fields of versions 13 and 14
            str("lockouts@corp.test"); str("smtp.corp.test");
            w.Write(2);
            str("Helpdesk"); w.Write(1); str("S-1-5-21-1000-2000-3000-1201");
            str("Self-service"); w.Write(1); str("S-1-5-21-1000-2000-3000-1202");
            str("exchange.corp.test"); str("secret"); str("helpdesk"); str("pop.corp.test"); str("s3cret");
            w.Write(110); w.Write(0); w.Write(0);               // port, POP3, remote control off
            w.Write(0); str("");                                // reserved of versions 3 and 9
            return stream.ToArray();
        }
    }
}
