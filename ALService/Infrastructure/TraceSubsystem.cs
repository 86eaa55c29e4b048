/*
 * Fixed set of named trace categories used to tag log records, each pairing a SubsystemCodes value
 * with the text placed at the start of a record. Instances come only from the private constructor,
 * so the static fields are the complete set and callers pass them by reference through the static
 * properties. A few are public for use outside the assembly; the rest are internal.
 */
namespace ALService.Infrastructure
{
    public class TraceSubsystem
    {
        internal SubsystemCodes SubsystemNumber { get; private set; }
        internal string SubsystemName { get; private set; }

        /// <summary>
        /// Turns the name into a record prefix, for example Core gives "CORE: "; a null or empty
        /// name, as in Empty, gives an empty string so no separator is added.
        /// </summary>
        internal string LogRecordPrefix
        {
            get
            {
                if (string.IsNullOrEmpty(SubsystemName))
                    return "";

                return string.Format("{0}: ", SubsystemName);
            }
        }

        /// <summary>
        /// Private so no categories can be created beyond the static ones below.
        /// </summary>
        private TraceSubsystem(SubsystemCodes number, string name)
        {
            SubsystemNumber = number;
            SubsystemName = name;
        }

        /// <summary>
        /// Each field is built once when the class is first used; the name string, not the field
        /// name, is what appears in log output, so for example ProcessFinding logs as INVLOGON
        /// REASON RESEARCH and Updating as OLDALEUPDATING.
        /// </summary>
        private static readonly TraceSubsystem notifylistExtended = new TraceSubsystem(SubsystemCodes.NotifyListExtended, "NOTIFYLIST");
        private static readonly TraceSubsystem examination = new TraceSubsystem(SubsystemCodes.Examination, "EXAMINATION");
        private static readonly TraceSubsystem core = new TraceSubsystem(SubsystemCodes.Core, "CORE");
        private static readonly TraceSubsystem remoteControl = new TraceSubsystem(SubsystemCodes.RemoteControl, "REMOTE CONTROL");
        private static readonly TraceSubsystem eventNotifications = new TraceSubsystem(SubsystemCodes.EventNotifications, "EVENT WATCHING INFO");
        private static readonly TraceSubsystem processFinding = new TraceSubsystem(SubsystemCodes.ProcessFinding, "INVLOGON REASON RESEARCH");
        private static readonly TraceSubsystem security = new TraceSubsystem(SubsystemCodes.Security, "SECURITY");
        private static readonly TraceSubsystem accountManagement = new TraceSubsystem(SubsystemCodes.AccountManagement, "ACCOUNT MANAGEMENT");
        private static readonly TraceSubsystem extended = new TraceSubsystem(SubsystemCodes.Extended, "!EXTENDED");
        private static readonly TraceSubsystem undefined = new TraceSubsystem(SubsystemCodes.Undefined, "!UNDEFINED");
        private static readonly TraceSubsystem network = new TraceSubsystem(SubsystemCodes.Network, "NETWORK");
        private static readonly TraceSubsystem monitoring = new TraceSubsystem(SubsystemCodes.Monitoring, "MONITORING");
        /// <summary>
        /// Uses an empty name so records tagged with it carry no prefix at all.
        /// </summary>
        private static readonly TraceSubsystem empty = new TraceSubsystem(SubsystemCodes.Empty, string.Empty);
        private static readonly TraceSubsystem license = new TraceSubsystem(SubsystemCodes.License, "LICENSE");
        private static readonly TraceSubsystem pop3extended = new TraceSubsystem(SubsystemCodes.POP3Extended, "POP3");
        private static readonly TraceSubsystem monitoringExtended = new TraceSubsystem(SubsystemCodes.ExtendedMonitoring, "MONITORING EXT");
        /// <summary>
        /// Shares its printed name with monitoringExtended, so records from these two categories
        /// look the same in text and differ only in SubsystemNumber.
        /// </summary>
        private static readonly TraceSubsystem monitoringProfiler = new TraceSubsystem(SubsystemCodes.MonitoringProfiler, "MONITORING EXT");
        private static readonly TraceSubsystem updating = new TraceSubsystem(SubsystemCodes.Updating, "OLDALEUPDATING");
        private static readonly TraceSubsystem emailNotifications = new TraceSubsystem(SubsystemCodes.EmailNotifications, "NOTIFICATIONS");


        /// <summary>
        /// Public accessors; they return the same shared instance on every call.
        /// </summary>
        public static TraceSubsystem Examination { get { return examination; } }
        public static TraceSubsystem Extended { get { return extended; } }
        public static TraceSubsystem Empty { get { return empty; } }

        #region internal use

        /// <summary>
        /// Internal accessors, available only within this assembly, again returning the single
        /// shared instance.
        /// </summary>
        internal static TraceSubsystem Core { get { return core; } }
        internal static TraceSubsystem RemoteControl { get { return remoteControl; } }
        internal static TraceSubsystem EventNotifications { get { return eventNotifications; } }
        internal static TraceSubsystem ProcessFinding { get { return processFinding; } }
        internal static TraceSubsystem Security { get { return security; } }
        internal static TraceSubsystem AccountManagement { get { return accountManagement; } }
        internal static TraceSubsystem Undefined { get { return undefined; } }
        internal static TraceSubsystem Network { get { return network; } }
        internal static TraceSubsystem Monitoring { get { return monitoring; } }
        internal static TraceSubsystem License { get { return license; } }
        internal static TraceSubsystem POP3Extended { get { return pop3extended; } }
        internal static TraceSubsystem NotifyListExtended { get { return notifylistExtended; } }
        internal static TraceSubsystem MonitoringExtended { get { return monitoringExtended; } }
        internal static TraceSubsystem MonitoringProfiler { get { return monitoringProfiler; } }
        internal static TraceSubsystem Updating { get { return updating; } }
        internal static TraceSubsystem EmailNotifications { get { return emailNotifications; } }

        #endregion
    }
}
