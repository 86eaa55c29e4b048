/*
 * Polls an Exchange mailbox for remote-control mail and turns each message into the event
 * arguments the base listener consumes; replies go back over SMTP. GetMessages reaches the mailbox
 * through the Exchange organization and server and reads every folder except Sent Items. It
 * converts each stored item into a MailMessage and then deletes the items from the server. When an
 * item has no sender, the address is recovered by scanning its text for the first address-shaped
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALService.Plugins;
using System.Security.Principal;
using ALService.Examination.Results;
using ALService.Infrastructure;
using ALService.Tasks;
using ALService.RemoteControl;
using ALService.RemoteControl.Senders;
using ALService.RemoteControl.Listeners.MSExchange;
using System.Net.Mail;

namespace ALService.RemoteControl.Listeners
{
    abstract class ListenerWithSmtpRespondent<T> : DefaultMessageListener<T>
    {
        internal ListenerWithSmtpRespondent(RemoteControlSettings settings)
            : base(settings)
        { }
        /// <summary>
        /// The reply goes to the incoming message's sender and reuses its subject and body.
        /// </summary>
        protected override ISender GetResponser(RemoteControlSettings settings, MessageEventArgs message)
        {
            return new SmtpNotificationRespondent(message.From, message.Subject, message.Body);
        }
        /// <summary>
        /// Returns the first address-shaped substring of the text, or an empty string when nothing
        /// matches or matching throws. Before the @ the pattern accepts letters, digits,
        /// underscores, dots and hyphens. After it come one or more domain labels of at least two
        /// characters, each starting with a letter or digit, and a final label of letters only. A
        /// one-character domain label therefore ends the match.
        /// </summary>
        protected static string GetFromAddress(string body)
        {
            try
            {
                var regex = new System.Text.RegularExpressions.Regex(@"(?<address>[-.\w]+@(?:[a-z\d][-a-z\d]+\.)+[a-z]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!regex.IsMatch(body))
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl, "Cannot resolve 'from'");
                    return "";
                }
                return regex.Match(body).Groups["address"].Value;
            }
            catch (Exception error)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, error);
                return "";
            }
        }
    }
    class ExchangeServerListener : ListenerWithSmtpRespondent<MailMessage>
    {
        protected string Domain { get; set; }
        protected string Organization { get; set; }
        protected string Server { get; set; }

        public ExchangeServerListener(RemoteControlSettings settings, string server, string domain, string organization)
            : base(settings)
        {
            Server = server;
            Domain = domain;
            Organization = organization;
        }

        protected override MessageEventArgs ParseMessage(System.Net.Mail.MailMessage message)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Parsed {0}", message.Body);
            // A missing sender becomes an empty string rather than null, and the recipient list
            // passed on is always empty.
            var from = message.From == null ? "" : message.From.Address;
            return new MessageEventArgs(message.Body, message.Subject, new string[] { from }, new string[] { }, message.IsBodyHtml);
        }

        protected override IEnumerable<MailMessage> GetMessages(RemoteControlSettings settings)
        {
            var organization = new MSExchange.MSExchangeOrganization(Domain, Organization);
            var respondentServer = organization.GetExchangeServer(Server);
            // An unreachable server yields an empty batch rather than an exception.
            if (!respondentServer.IsOnLine())
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,"Server offline");
                return new List<MailMessage>();
            }
            // The mailbox user is the part of the configured account before the first @, or the
            // whole account when it contains no @.
            var folders = respondentServer.GetClientAccessRole().GetMailBox(MSExchange.ADUtils.ADNavigator.User(Domain,settings.Account.Split('@')[0])).Folders;
            var stubs = folders.Where(x => !x.Name.Equals("Sent Items")).SelectMany(x => x.GetMessages()).ToList();
            // ToArray forces every item to be opened and converted now, before the next line
            // deletes the items from the server.
            var messages = stubs.Select(x => x.Open()).Select(GetMailMessage).ToArray();
            stubs.ForEach(x => x.Delete());
            return messages;
        }

        private static MailMessage GetMailMessage(IMailMessage message)
        {
            var from = GetMailAddress(message);
            var mailMessage = new MailMessage();
            mailMessage.Body = message.Text;
            mailMessage.Subject = message.Subject;
            if (from != null) mailMessage.From = from;
            return mailMessage;   
        }

        private static MailAddress GetMailAddress(IMailMessage message)
        {
            try
            {
                // Falls back to scanning the body text when the item has no sender. An empty
                // result makes the MailAddress constructor throw, which lands in the catch, so the
                // message is left without a From.
                var from = ListenerWithSmtpRespondent<MailMessage>.GetFromAddress(String.IsNullOrEmpty(message.From) ? message.Text : message.From);
                return new MailAddress(from);
            }
            catch(Exception error)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, error);
                return null;
            }
        }
    }
}
