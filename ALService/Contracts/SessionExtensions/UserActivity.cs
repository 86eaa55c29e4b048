/*
 * Turns an internal session record into a serializable activity entry for reports. The constructor
 * copies the record's fields and builds the display text from a resource template, choosing a
 * different template for investigation results. It then replaces the target and caller SIDs with
 * account names where Windows can resolve them. Any failed SID lookup leaves the raw SID string in
 * place instead of throwing.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Principal;
using ALService.Tasks;

namespace ALService.Contracts.SessionExtensions
{
    [DataContract]
    public class UserActivity
    {
        [DataMember]
        public string Text { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public DateTime? Date { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public TaskStatuses Status { get; set; }

        [DataMember]
        public string Caller { get; set; }

        /// <summary>
        /// Returns the NT account name for a SID string, or the input unchanged when parsing or
        /// translation throws for any reason, including a null or malformed SID or an unmapped
        /// account.
        /// </summary>
        public string GetCallerName(string sid)
        {
            string result = sid;

            try
            {
                result = new SecurityIdentifier(sid).Translate(typeof(NTAccount)).Value;
            }
            catch
            {
            }

            return result;
        }

        public UserActivity(SessionElemData sessionElem)
        {
            Id = sessionElem.Id;
            Text = sessionElem.Text;

            // Investigation results get every ")" stripped before formatting, so "Scan (host)"
            // becomes "Scan (host" ahead of the template's own text.
            if (sessionElem is InvestigationResultData)
            {
                Text = Text.Replace(")", "");
                Text = string.Format(Properties.Resources.UserActivityInvReport, Text, GetCallerName(sessionElem.CallerSid));
            }
            else
            {
                Text = string.Format(Properties.Resources.UserActivityTextTemplate, sessionElem.Text, GetCallerName(sessionElem.CallerSid));
            }
            // FinishTime is copied as is, so Date stays null for a session that has not finished.
            Date = sessionElem.FinishTime;
            Status = sessionElem.Status;
            Caller = sessionElem.CallerSid;
            // Starts as the raw SID, and the lookup below overwrites it only when translation
            // succeeds.
            UserName = sessionElem.SID;
            Description = sessionElem.Description;

            // Getting UserName for activity target
            try
            {
                UserName = new SecurityIdentifier(UserName).Translate(typeof(NTAccount)).Value;
            }
            catch { }

            // Getting UserName for activity caller
            try
            {
                Caller = new SecurityIdentifier(Caller).Translate(typeof(NTAccount)).Value;
            }
            catch { }
        }
    }
}
