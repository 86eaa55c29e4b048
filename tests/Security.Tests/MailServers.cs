using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ALTool.ALService;

namespace Security.Tests
{
    /// <summary>
    /// Debian's mail servers on loopback, each in a folder of its own: dovecot serves one POP3
    /// mailbox (user helpdesk, password secret), greeting as host mail-01, and aiosmtpd keeps what
    /// it receives in a maildir.
    /// </summary>
    public class MailServers : IDisposable
    {
        public readonly int Pop3Port = FreePort(), SmtpPort = FreePort();
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mail-" + Guid.NewGuid().ToString("N"));
        private readonly Process dovecot, smtp;

        public MailServers()
        {
            foreach (var sub in new[] { "run", "mailbox/cur", "mailbox/new", "mailbox/tmp" })
                Directory.CreateDirectory(Path.Combine(dir, sub));
            File.WriteAllText(Path.Combine(dir, "users"), "helpdesk:{PLAIN}secret\n");
            File.WriteAllText(Path.Combine(dir, "dovecot.conf"), string.Join("\n",
                "protocols = pop3", "listen = 127.0.0.1", "ssl = no", "disable_plaintext_auth = no",
                "base_dir = " + dir + "/run", "state_dir = " + dir + "/run", "log_path = " + dir + "/dovecot.log",
                "first_valid_uid = 1", "pop3_uidl_format = %g", "login_greeting = mail-01 ready.",
                "passdb {", "  driver = passwd-file", "  args = scheme=PLAIN " + dir + "/users", "}",
                "userdb {", "  driver = static", "  args = uid=65534 gid=65534 home=" + dir + " mail=maildir:" + dir + "/mailbox", "}",
                "service pop3-login {", "  inet_listener pop3 {", "    port = " + Pop3Port, "  }", "}", ""));
            // The mailbox belongs to the unprivileged user that dovecot serves it as.
            Process.Start("chmod", "-R a+rwX " + dir).WaitForExit();

            dovecot = Process.Start(new ProcessStartInfo("dovecot", "-F -c " + dir + "/dovecot.conf") { UseShellExecute = false });
            smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + SmtpPort + " -c aiosmtpd.handlers.Mailbox " + dir + "/received") { UseShellExecute = false });
            foreach (int port in new[] { Pop3Port, SmtpPort })
                for (int i = 0; i < 100 && !Listening(port); i++)
                    Thread.Sleep(100);
        }

        /// <summary>Has the service send its notifications through this SMTP server to helpdesk@corp.test.</summary>
        public void ReceiveNotificationsOf(ISettingsManager settings)
        {
            var notifications = settings.GetNotificationsSettings();
            notifications.IsEnabled = true;
            notifications.SMTPServer = "127.0.0.1";
            notifications.SMTPPort = SmtpPort;
            notifications.FromAddress = "lockouts@corp.test";
            notifications.Emails = new List<string> { "helpdesk@corp.test" };
            settings.SetNotificationsSettings(notifications);
        }

        /// <summary>Puts a message into the POP3 mailbox.</summary>
        public void Deliver(string from, string subject, string body)
        {
            File.WriteAllText(Path.Combine(dir, "mailbox", "new", Guid.NewGuid().ToString("N")),
                "From: " + from + "\r\nTo: helpdesk@corp.test\r\nSubject: " + subject + "\r\n\r\n" + body + "\r\n");
        }

        public int MessagesInMailbox
        {
            get { return Directory.GetFiles(Path.Combine(dir, "mailbox", "new")).Length + Directory.GetFiles(Path.Combine(dir, "mailbox", "cur")).Length; }
        }

        /// <summary>The messages that the SMTP server has received, as text.</summary>
        public string[] Received()
        {
            string received = Path.Combine(dir, "received", "new");
            return Directory.Exists(received) ? Directory.GetFiles(received).Select(File.ReadAllText).ToArray() : new string[0];
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            // Stopped as a user stops them (TERM), so that dovecot takes its own children down too.
            foreach (var process in new[] { dovecot, smtp })
                if (!process.HasExited)
                    Process.Start("kill", process.Id.ToString()).WaitForExit();
            try { Directory.Delete(dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
