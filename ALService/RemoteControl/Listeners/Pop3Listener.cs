/*
 * Fetches mail over plain POP3, using a fresh TCP session for each message. Each session reads the
 * greeting, logs in, issues LIST and, if the mailbox is not empty, retrieves and deletes message 1
 * and quits. The loop ends when LIST reports nothing. Retrieved text becomes a MailMessage holding
 * only From, Subject and the raw text as body. ParseMessage(MailMessage) then turns it into
 * MessageEventArgs. Commands go out through the NetworkStream, and replies come back through a
 * StreamReader on the same client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using ALService.Infrastructure;

namespace ALService.RemoteControl.Listeners
{
    class Pop3Listener : ListenerWithSmtpRespondent<MailMessage>
    {

        #region Pop3Commands enum
        /// <summary>
        /// RETR and DELE always address message 1. Each deletion is committed at QUIT, and the next
        /// session numbers the remaining messages from 1 again.
        /// </summary>
        private static class Pop3Commands
        {
            public const string UserCommand = "USER {0}";
            public const string PassCommand = "PASS {0}";
            public const string ListCommand = "LIST";
            public const string DeleteFirstCommand = "DELE 1";
            public const string RetrFirstCommand = "RETR 1";
            public const string QuitCommand = "QUIT";
        }
        #endregion

        public Pop3Listener(RemoteControlSettings settings)
            : base(settings)
        {

        }

        protected override IEnumerable<MailMessage> GetMessages(RemoteControlSettings settings)
        {
            var result = new List<MailMessage>();
            try
            {
                while (true)
                {
                    // One connection per message. Under POP3, a DELE takes effect only when the
                    // session ends with QUIT.
                    using (var client = new TcpClient(this.Settings.ServerAddress, this.Settings.Port))
                    {
                        using (var tcpStream = client.GetStream())
                        {
                            using (var reader = new StreamReader(client.GetStream()))
                            {
                                Login(tcpStream, reader);
                                var hasMessages = HasNewMessages(tcpStream, reader);
                                if (hasMessages)
                                {
                                    TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Getting first");
                                    SendMessage(tcpStream, Pop3Commands.RetrFirstCommand);

                                    TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Getting mail");
                                    // The RETR status line is not read on its own. It becomes the
                                    // first line of the collected text and is not checked for an
                                    // error.
                                    result.Add(ParseMessage(ReadAnswerToDot(reader)));

                                    TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Deleting mail");
                                    SendMessage(tcpStream, Pop3Commands.DeleteFirstCommand);
                                    ReadAnswer(reader);

                                    TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Quit");
                                    // The QUIT reply is not read; the using blocks then close the
                                    // connection.
                                    SendMessage(tcpStream, Pop3Commands.QuitCommand);
                                }
                                else
                                {
                                    TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Quit");
                                    SendMessage(tcpStream, Pop3Commands.QuitCommand);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a "-" reply turned into an exception by ReadAnswer, ends
                // fetching. Messages gathered so far are returned, and they are already deleted on
                // the server.
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, ex);
            }
            return result;
        }

        protected override MessageEventArgs ParseMessage(MailMessage message)
        {
            // A null To or From becomes an empty sequence.
            var to = message.To == null ? new List<string>() : message.To.Select(x => x.Address);
            var from = message.From == null ? new List<string> { }.AsEnumerable() : new[] { message.From.Address };
            return new MessageEventArgs(message.Body, message.Subject, from, to, message.IsBodyHtml);
        }

        /// <summary>
        /// Reads one line. With checkError, a line that begins with "-" throws with the text after
        /// the dash; for example, "-ERR bad login" throws "ERR bad login".
        /// </summary>
        protected static string ReadAnswer(StreamReader reader, bool checkError = true)
        {
            var answer = reader.ReadLine();
            if (!checkError)
                return answer;
            var regex = new Regex("^[-](?<errorMessage>.*)");
            var match = regex.Match(answer);
            if (match.Success)
            {
                throw new Exception(match.Groups["errorMessage"].Value);
            }
            return answer;
        }

        /// <summary>
        /// Collects lines until one that is exactly ".", prefixing each with a newline. For
        /// example, the lines "+OK", "Subject: hi" and "." return a newline, "+OK", a newline and
        /// "Subject: hi", with no trailing newline.
        /// </summary>
        protected static string ReadAnswerToDot(StreamReader reader)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Reading answer to dot: reader is null - {0}", new object[] { reader == null });
            var sb = new StringBuilder();
            while (true)
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Reading answer");
                var answer = ReadAnswer(reader, false);
                if (answer.Equals("."))
                {
                    return sb.ToString();
                }
                sb.Append(Environment.NewLine).Append(answer);
            }
        }

        /// <summary>
        /// The greeting, USER reply and PASS reply are each checked, so a "-" reply at any step
        /// throws.
        /// </summary>
        protected void Login(NetworkStream tcpStream, StreamReader reader)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Trying to login");
            ReadAnswer(reader);

            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Sending account");
            SendMessage(tcpStream, String.Format(Pop3Commands.UserCommand, this.Settings.Account));
            ReadAnswer(reader);

            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Sending password");
            SendMessage(tcpStream, String.Format(Pop3Commands.PassCommand, this.Settings.Password));
            ReadAnswer(reader);

            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Completed");
        }

        /// <summary>
        /// Reads the LIST status line, then drains the listing up to "." so the next command's
        /// reply lines up. The regex treats a 0 at the start or after a non-digit, followed by "
        /// messages" or " 0", as empty. "+OK 0 messages" returns false, while "+OK 10 messages"
        /// returns true because the 0 follows a digit.
        /// </summary>
        protected static bool HasNewMessages(NetworkStream tcpStream, StreamReader reader)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Checking messages");

            SendMessage(tcpStream, Pop3Commands.ListCommand);
            var answer = ReadAnswer(reader);
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Answer (list) is {0}", new object[]{answer});
            ReadAnswerToDot(reader);
            return !new Regex("([^0-9]+0 messages)|(^0 messages)|(^0 0)|([^0-9]+0 0)|(-ERR)").IsMatch(answer);
        }

        /// <summary>
        /// Appends Environment.NewLine and encodes as ASCII, so any non-ASCII character is sent as
        /// '?'.
        /// </summary>
        protected static void SendMessage(NetworkStream tcpStream, string message)
        {
            message += Environment.NewLine;
            byte[] data = Encoding.ASCII.GetBytes(message.ToCharArray());
            tcpStream.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Uses the first "From:" anywhere in the text. The capture runs to the end of that line,
        /// excluding the line feed but possibly including a carriage return, and is passed to
        /// GetFromAddress. Any failure, such as MailAddress rejecting the result, is logged and
        /// gives null.
        /// </summary>
        private static MailAddress GetFromAddressFromMessage(string message)
        {
            try
            {
                const string fromAddressPattern = @"From:(?<fromAddress>.*)";

                Match m = Regex.Match(message, fromAddressPattern);
                if (!m.Success)
                {
                    return null;
                }

                var fromString = m.Groups["fromAddress"].Value;
                var fromAddress = GetFromAddress(fromString);
                return new MailAddress(fromAddress);
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the first "Subject:" anywhere in the text, stopping at CR or LF, and returns an
        /// empty string when none is found.
        /// </summary>
        private static string GetSubject(string message)
        {
            const string subjectPattern = @"Subject:(?<subject>[^\r\n]*)";

            Match m = Regex.Match(message, subjectPattern);

            if (!m.Success)
            {
                return "";
            }
            return m.Groups["subject"].Value;
        }

        /// <summary>
        /// The body is the whole retrieved text, including the status line and headers. A null From
        /// is left unset, and a subject the setter rejects is logged and left unset.
        /// </summary>
        protected static MailMessage ParseMessage(string message)
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Parsing message {0}", new object[] { message });
            var fromAddress = GetFromAddressFromMessage(message);
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "From address is {0}", new object[] { fromAddress });
            var subject = GetSubject(message);
            TraceLog.Instance.TraceInformation(TraceSubsystem.POP3Extended, "Subject is {0}", new object[] { subject });

            var result = new MailMessage();
            if(fromAddress != null)
                result.From = fromAddress;
            try
            {
                result.Subject = subject;
            }
            catch(Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, "Subject is {0}. Exception: {1}", new object[]{subject, ex});
            }
            result.Body = message;
            return result;
        }

    }
}
