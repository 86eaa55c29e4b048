/*
 * Serializable snapshot of one account's lockout state as seen from a domain controller: its name
 * and SID, the lock flag, the workstation, the bad-password and lockout counts, the lockout time
 * and the operation currently in progress.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Principal;

namespace ALService.Entities.ALInfos
{
    [DataContract]
    public sealed class ALObjData
    {
        [DataMember]
        public string FullName { get; set; }

        [DataMember]
        public string DCName { get; set; }

        /// <summary>
        /// Holds a text form of the lock state next to the nullable IsLockedOut, and nothing in
        /// this class keeps the two in step.
        /// </summary>
        [DataMember]
        public string IsLockedOutStr { get; set; }

        [DataMember]
        public bool? IsLockedOut { get; set; }

        [DataMember]
        public string Workstation { get; set; }

        [DataMember]
        public Int32 BadPwdCount { get; set; }

        [DataMember]
        public DateTime? LockoutTime { get; set; }

        [DataMember]
        public int LockoutsCount { get; set; }

        [DataMember]
        public string CurrentOperation { get; set; }

        [DataMember]
        public string Sid { get; set; }
    }
}
