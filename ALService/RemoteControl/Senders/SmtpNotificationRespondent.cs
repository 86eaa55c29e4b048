/*
 * Sends remote-control replies and other messages as e-mail over SMTP, using the current
 * notification settings. Response mails every address in those settings on a thread-pool thread
 * and returns at once. SendMessage sends a single message on the caller's thread after the license
 * call. Neither sends anything when notifications are disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALService.Infrastructure;
using System.Threading;

namespace ALService.RemoteControl.Senders
{
    class SmtpNotificationRespondent : Respondent
    {
        /// <summary>
        /// Empty address list, subject and source body.
        /// </summary>
        public SmtpNotificationRespondent() :
            base(new string[0], string.Empty, string.Empty) { }

        public SmtpNotificationRespondent(IEnumerable<string> responseAddress, string subject, string sourceBody)
            : base(responseAddress, subject, sourceBody) { }

        public override void Response(string subject, string text)
        {
            // The settings are read once per call and captured by the queued work, so a later
            // settings change does not affect a reply that is already queued.
            NotificationsSettings ns = SettingsManager.Instance.GetNotificationsSettings();
            if (ns.IsEnabled)
            {
                System.Net.Mail.SmtpClient mailClient = new System.Net.Mail.SmtpClient(ns.SMTPServer, ns.SMTPPort);
                // Queuing keeps the caller from waiting on SMTP, and exceptions thrown here cannot
                // reach the caller, hence the catch blocks inside.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        List<string> emails = ns.Emails.ToList();
                        emails.ForEach(strTo =>
                        {
                            // An SmtpException for one recipient is logged and the loop moves on
                            // to the next address; any other exception ends the loop and is logged
                            // below.
                            try
                            {
                                mailClient.Send(new System.Net.Mail.MailMessage(ns.FromAddress, strTo, subject, text));
                            }
                            catch (System.Net.Mail.SmtpException se)
                            {
                                TraceLog.Instance.TraceWarning(TraceSubsystem.EmailNotifications, "smtpserver: {0}, smtpport: {1}, from: {2}, to: {3}\n{4}", mailClient.Host, mailClient.Port, ns.FromAddress, strTo, se);
                            }
                        }
                        );

                    }
                    catch (Exception ex)
                    {
                        TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
                    }
                });
            }
        }

        public override void SendMessage(string to, string subject, string text)
        {
            NotificationsSettings ns = SettingsManager.Instance.GetNotificationsSettings();
            // This comes before the enabled check, so it runs even when nothing will be sent.
            License.LicenseManager.Instance.WaitForLicense();
            if (ns.IsEnabled)
            {
                System.Net.Mail.SmtpClient mailClient = new System.Net.Mail.SmtpClient(ns.SMTPServer, ns.SMTPPort);
                // Unlike Response, send failures here propagate to the caller.
                mailClient.Send(new System.Net.Mail.MailMessage(ns.FromAddress, to, subject, text));
            }
        }
    }
}
