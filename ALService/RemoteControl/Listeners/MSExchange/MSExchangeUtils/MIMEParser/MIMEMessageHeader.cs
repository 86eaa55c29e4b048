/*
 * Adds message-level header fields on top of the part header parser. Subject, Message-ID, Date and
 * Received are kept here; every other header goes to the base class. The subject is decoded once
 * after all headers are parsed, and the date and ID accessors derive fallbacks when a field is
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEMessageHeader : MIMEPartHeader
    {
        private readonly bool offlineMode;
        private string subject = "";
        private DateTime date = DateTime.MinValue;
        private DateTime received = DateTime.MinValue;
        private string messageID = "";

        protected MIMEMessageHeader(bool isOfflineMode)
        {
            offlineMode = isOfflineMode;
        }

        public bool IsOfflineMode
        {
            get
            {
                return offlineMode;
            }
        }

        public virtual void SetSubject(string newSubject)
        {
            subject = MIMEMessageBodyContainer.DecodeString(newSubject);
        }


        protected override void ParseNSave(string key, string val)
        {
            switch (key.ToLower())
            {
                case "subject":
                    subject = val;
                    break;
                case "message-id":
                    // The first and last characters are dropped, so "<id@host>" is stored as
                    // "id@host".
                    messageID = val.Substring(1, val.Length - 2);
                    break;
                case "date":
                    // A date that cannot be read leaves the Date time unset rather than aborting
                    // the whole header parse.
                    DateTime.TryParse(val, out date);
                    break;
                case "received":
                    ParseReceived(val);
                    break;
                default:
                    base.ParseNSave(key, val);
                    break;
            }
        }

        /// <summary>
        /// Collects distinct e-mail addresses found anywhere in a string, with the pattern matched
        /// regardless of letter case.
        /// </summary>
        public static List<string> GetEmails(string s)
        {
            var emailRegex = new Regex(@"[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            var matches = emailRegex.Matches(s);
            var emails = new List<string>(matches.Count);


            foreach (Match f in matches)
            {
                // The list is kept sorted by StringCIComparer so that BinarySearch can tell
                // whether an equal address is already present. It is re-sorted after each add to
                // keep that true.
                if (emails.BinarySearch(f.Value, new StringCIComparer()) < 0)
                {
                    if (!emails.Contains(f.Value))
                    {
                        emails.Add(f.Value);
                    }

                    emails.Sort(new StringCIComparer());
                }
            }

            return emails;
        }

        protected override void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader parentHd)
        {
            // Decoding waits until the base parser has read every header, so a Subject seen late
            // is still decoded.
            base.LoadFromLines(lines, parentHd);
            DecodeSubject();
        }

        protected void DecodeSubject()
        {
            subject = MIMEMessageBodyContainer.DecodeString(subject);
        }

        private void ParseReceived(string val)
        {
            string[] parts = val.Split(';');

            DateTime date;

            // Only a value with exactly one ';' is used, taking the date after it. When several
            // Received headers parse, the last one read wins.
            if ( parts.Length == 2 && DateTime.TryParse(parts[1], out date))
            {
                received = date;
            }
        }

        public string Subject
        {
            get
            {
                return subject;
            }
        }

        public DateTime MsgDateField
        {
            get
            {
                // The Received time is preferred over Date; with neither, this is
                // DateTime.MinValue converted to UTC.
                return received != DateTime.MinValue ? received.ToUniversalTime() : date.ToUniversalTime();
            }
        }

        public string IDField 
        {
            get
            {
                // An empty ID is replaced by "EmptyID" followed by the ticks of MsgDateField, so
                // the value returned is never empty.
                return String.IsNullOrEmpty(messageID) ? "EmptyID"+MsgDateField.Ticks: messageID;
            }
        }
    }
}
