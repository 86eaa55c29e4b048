/*
 * Extends the domain controller event arguments with data from process finding: the process, its
 * command line, running processes, the logon type and the linked failed-logon event. Each
 * constructor starts RunningProcessess as an empty list and leaves IsDomainAuditEnabled null,
 * meaning not yet known. DefaultRequester gives requesters a registry-configured time window and
 * leaves Request to subclasses.
 */
using ALService.Properties;
using EllaVanLib;
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Serialization;
using ALService.Infrastructure;

namespace ALService.EventWatch.ProcessFinding
{
    [DataContract]
    public class ProcessEventArgs : DCSpyEventArgs
    {
        [DataMember]
        public uint ProcessID { get; set; }
        [DataMember]
        public List<string> RunningProcessess { get; set; }
        [DataMember]
        public string ProcessName { get; set; }
        [DataMember]
        public string CommandLine { get; set; }
        [DataMember]
        public string Reason { get; set; }
        [DataMember]
        public string LogonType { get; set; }
        [DataMember]
        public long FailLogonEventID { get; set; }
        [DataMember]
        public uint FailLogonEventNumber { get; set; }
        [DataMember]
        public string[] FailLogonInsertionStrings { get; set; }
        /// <summary>
        /// Indicates whether Logon/Logoff audit is enabled
        /// </summary>
        [DataMember]
        public bool? IsDomainAuditEnabled { get; set; }


        public ProcessEventArgs(int nEventCode,
                              uint nRecordNumber,
                              DateTime dtTimeWritten,
                              DateTime dtTimeGenerated,
                              string[] strsInsertionStrings,
                              string dcName,
                              string server)
            : base(nEventCode,nRecordNumber,dtTimeWritten,dtTimeGenerated,strsInsertionStrings,dcName,server)
        {
            RunningProcessess = new List<string>();
            IsDomainAuditEnabled = null;
        }

        public ProcessEventArgs(ManagementBaseObject mbo, string server)
            : base(mbo,server)
        {
            RunningProcessess = new List<string>();
            IsDomainAuditEnabled = null;
        }

        /// <summary>
        /// The copy passes the fields back through the base constructor, so controller-name
        /// resolution and client-info lookups run again instead of being copied. The cached SID and
        /// any values specific to ProcessEventArgs are not carried over.
        /// </summary>
        public ProcessEventArgs(DCSpyEventArgs args)
            : base(args.EventID, args.RecordNumber,args.TimeWritten, 
                   args.TimeGenerated, args.InsertionStrings, 
                   args.DCName, args.MonitoredObject)
        {
            RunningProcessess = new List<string>();
            IsDomainAuditEnabled = null;
        }
    }


    abstract class DefaultRequester : IRequester
    {
        #region Private fields -----------------------------------------------
        private const string imprecisionRegName = "PF_Imprecision";
        #endregion

        #region Properties ---------------------------------------------------
        /// <summary>
        /// Read from the registry on every access as a whole number of minutes under
        /// PF_Imprecision, defaulting to 2. A missing key, a non-integer value or any other failure
        /// is logged and also gives 2 minutes.
        /// </summary>
        protected TimeSpan Imprecision
        {
            get
            {
                try
                {
                    var key = DB_Utils.GetOrCreateWorkedRegistryKey("Ellavan\\" + Resources.ProductCode, 
                        Microsoft.Win32.Registry.LocalMachine);
                    var minutes = (int)key.GetValue(imprecisionRegName, 2);
                    return TimeSpan.FromMinutes(minutes);
                }catch(Exception ex)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
                    return TimeSpan.FromMinutes(2);
                }
            }
        }
        #endregion

        #region Methods ------------------------------------------------------
        public abstract void Request(ProcessEventArgs args, uint minId = 0);


        #endregion
    }

}
