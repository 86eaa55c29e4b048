using System.Linq;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    public class RemoteControlTests
    {
        [Fact]
        public void UnlockRequestsByMailAreCheckedAndAnsweredByMail()
        {
            using (var mail = new MailServers())
            using (RunningService.Prepared(null))
            {
                // A wrong passcode, and the right one for an account that the directory cannot name.
                mail.Deliver("admin@corp.test", "unlock", "Account Name: jdoe\r\nUNLOCK: guess");
                mail.Deliver("admin@corp.test", "unlock", "Account Name: jroe\r\nUNLOCK: s3cret");
                // An account that resolves, asked for from a domain written with capitals.
                mail.Deliver("admin@Corp.Test", "unlock", "Account Name: BUILTIN\\Administrators\r\nUNLOCK: s3cret");

                var settings = Clients.Create<ISettingsManager>();
                mail.ReceiveNotificationsOf(settings);
                Clients.Create<IRemoteControlSettings>().SetRemoteControlSettings(new RemoteControlSettings
                {
                    IsEnabled = true, Type = Protocol.POP3, ServerAddress = "127.0.0.1", Port = mail.Pop3Port,
                    Account = "helpdesk", Password = "secret", ConfirmationPassword = "s3cret",
                });

                ServiceTests.WaitFor(() => mail.Received().Length >= 3);
                var replies = mail.Received();
                Assert.Equal(3, replies.Length);
                Assert.Contains(replies, r => r.Contains("Subject: Account jdoe not unlocked") && r.Contains("Wrong passcode: account jdoe was not unlocked."));
                Assert.Contains(replies, r => r.Contains("jroe") && r.Contains("X-RcptTo: helpdesk@corp.test"));
                Assert.Equal(0, mail.MessagesInMailbox);
                // The unlock task names the sender as its caller.
                var log = Clients.Create<ITasksAuditLog>(new ServiceTests.SessionCallback());
                Assert.Contains(log.GetSessionElements("S-1-5-32-544"), e => e.Type == TaskTypes.Unlock && e.CallerSid == "admin@Corp.Test");
            }
        }
    }
}
