/*
 * Snapshot of license state sent over the service as a data contract. Setters are private, so only
 * the constructor sets values in code; the data contract serializer fills them directly on
 * deserialization.
 */
using System.Runtime.Serialization;

namespace ALService.License
{
    [DataContract]
    public class LicenseInfo
    {
        [DataMember]
        public bool IsEval { get; private set; }
        [DataMember]
        public int DaysLeft { get; private set; }
        [DataMember]
        public int TotalTrialDays { get; private set; }
        [DataMember]
        public bool IsLicenseOk { get; private set; }
        [DataMember]
        public string Company { get; private set; }
        [DataMember]
        public string Code { get; private set; }
        [DataMember]
        public int Count { get; private set; }
        [DataMember]
        public int ActiveUsers { get; private set; }
        [DataMember]
        public bool SupportExpires { get; private set; }

        /// <summary>
        /// The first argument, checkResult, becomes IsLicenseOk; the order differs from the order
        /// of the properties. LicenseManager passes the parsed licensed count as count and the
        /// number of recorded SIDs as activeUsers.
        /// </summary>
        public LicenseInfo(bool checkResult, bool isEval, int daysLeft, int totalTrialDays, string company, string code, int count, int activeUsers, bool supportExpires)
        {
            IsEval = isEval;
            DaysLeft = daysLeft;
            TotalTrialDays = totalTrialDays;
            IsLicenseOk = checkResult;
            Company = company;
            Code = code;
            Count = count;
            ActiveUsers = activeUsers;
            SupportExpires = supportExpires;
        }
    }
}
