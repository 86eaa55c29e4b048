/*
 * Notification settings serialized as a data contract: mail recipients and server, the web address
 * used to build per-user detail links, a history of web addresses, and a lazily created filter
 * that decides which users are notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace ALService
{
    [DataContract]
    public class NotificationsSettings
    {
        private const string fileName = "notifylist.txt";
        private bool includeWebAddress = false;
        private List<string> webAddressesHistory;
        private EventWatch.UserFilters.IUserFilter notifyFilter;

        public NotificationsSettings()
        {
            Emails = new HashSet<string>();
        }

        [DataMember]
        public bool IsEnabled { get; set; }
        [DataMember]
        public HashSet<string> Emails { get; set; }
        [DataMember]
        public string SMTPServer { get; set; }
        [DataMember]
        public int SMTPPort { get; set; }
        [DataMember]
        public string FromAddress { get; set; }
        [DataMember]
        public bool IncludeWebAddress 
        {
            // Reports false whenever WebAddress is null or empty, whatever was set, and the
            // serializer writes this computed value.
            get
            {
                return includeWebAddress && !string.IsNullOrEmpty(WebAddress);
            }
            set
            {
                includeWebAddress = value;
            }
        }

        [DataMember]
        public string WebAddress { get; set; }

        [DataMember]
        public List<string> WebAddressesHistory
        {
            get
            {
                // Created on first read, so the list is never null, even when deserialization left
                // the field unset.
                webAddressesHistory = webAddressesHistory ?? new List<string>();
                return webAddressesHistory;
            }
            set
            {
                webAddressesHistory = value;
            }
        }

        public string GenerateDetailsLink(string sid)
        {
            string webAddr = WebAddress ?? string.Empty;
            string scheme = webAddr.StartsWith("https://") ? "https://" : "http://";
            webAddr = webAddr.Replace(scheme, string.Empty);
            const string fileRegexp = @"\.aspx[^\w]*";
            Regex exp = new Regex(fileRegexp);
            var parts = webAddr.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            webAddr = parts.TakeWhile(x => !exp.IsMatch(x)).Aggregate(string.Empty, (a, x) => a + x + "/");
            webAddr = scheme + webAddr;
            var link = string.Format("user.aspx/{0}/Operations", sid);
            webAddr += link;
            return webAddr;
        }

        public void AddAddressToWebHistory(string url)
        {
            if (!WebAddressesHistory.Contains(url, StringComparer.InvariantCultureIgnoreCase))
            {
                WebAddressesHistory.Add(url);
            }
        }
        public bool ShouldSendNotification(System.Security.Principal.SecurityIdentifier user)
        {
            return NotifyFilter.Satisfies(user);
        }

        /// <summary>
        /// Built on first use from the fixed file name, then reused for every check.
        /// </summary>
        EventWatch.UserFilters.IUserFilter NotifyFilter
        {
            get
            {
                if (notifyFilter == null)
                {
                    notifyFilter = new EventWatch.UserFilters.IsInFileFilter(fileName);
                }
                return notifyFilter;
            }
        }
    }
}
