/*
 * Carries one domain controller event log record, built either from explicit values or from a WMI
 * event object, and serializable as a data contract. Both main constructors store the raw fields,
 * turn the controller name into a full host name (LDAP search first, DNS second), then derive the
 * client IP and name from the insertion strings of logon-failure events. The account SID is
 * derived on demand from the insertion strings and cached as a string so that it survives
 * serialization. Name and address lookup failures are logged and leave fallback values instead of
 * failing construction.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using ALService.Infrastructure;

namespace ALService.EventWatch
{
    /// <summary>
    /// The known-type list lets a data-contract serializer accept a ProcessEventArgs wherever a
    /// DCSpyEventArgs is declared.
    /// </summary>
    [DataContract]
    [KnownType(typeof(DCSpyEventArgs))]
    [KnownType(typeof(ProcessFinding.ProcessEventArgs))]
    public class DCSpyEventArgs : EventArgs
    {
        #region Private fields -----------------------------------------------
        [DataMember]
        [Obfuscation(Exclude = true)]
        private long     nEventID;           // event code
        [DataMember]
        private uint     nRecordNumber;        // event number
        [DataMember]
        private DateTime dtTimeWritten;      // event appearence time
        [DataMember]
        [Obfuscation(Exclude = true)]
        private DateTime dtTimeGenerated;    // event time occured in source log
        [DataMember]
        [Obfuscation(Exclude = true)]
        private string[] strsInsertionStrings; // additional event param
        [DataMember]
        private string   strDCName;   // Domain Controller name
        [DataMember]
        public string ClientIP { get; private set; }
        [DataMember]
        [Obfuscation(Exclude = true)]
        public string ClientName { get; private set; }
        /// <summary>
        /// String form of the resolved SID, filled by the Sid getter. Because it is a data member,
        /// a deserialized copy returns the SID without resolving the account again.
        /// </summary>
        [DataMember]
        private string sidValue;
        #endregion

        /// <summary>
        /// Only events in DCSpy.EvLogonFailure mix in the user name from insertion string 1, so
        /// such events at the same generated time for different users usually hash apart. All other
        /// events hash on the generated time alone.
        /// </summary>
        public override int GetHashCode()
        {
            var userHash = DCSpy.EvLogonFailure.Contains(nEventID)
                ? InsertionStrings[1].GetHashCode()
                : 0;

            return dtTimeGenerated.GetHashCode() ^ userHash;
        }


        /// <summary>
        /// Writes the hash inputs, the ws value from insertion string 5, the controller and the
        /// record number to the Extended subsystem. It indexes insertion strings 1 and 5 for every
        /// event type.
        /// </summary>
        public void PrintHash()
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.Extended,
                "ws = {0}, uid = {1}, time = {2}.{4}, hash time = {3}, dc={5}, recordnumber={6}, hashcode={7}",
                InsertionStrings[5], InsertionStrings[1], dtTimeGenerated, dtTimeGenerated.GetHashCode(),
                dtTimeGenerated.Millisecond, DCName, RecordNumber, GetHashCode());
        }

        public long   EventID            { get { return nEventID; } }
        public uint   RecordNumber       { get { return nRecordNumber; } }
        [Obsolete]
        public DateTime TimeWritten      { get { return dtTimeWritten; } }
        public DateTime TimeGenerated    { get { return dtTimeGenerated; } }
        public string[] InsertionStrings { get { return strsInsertionStrings; } }
        public string DCName             { get { return strDCName; } }

        
        /// <summary>
        /// Picks the account by event type: Kerberos failures use string 1, lockout and unlock
        /// events use string 2, and both are parsed as SID strings after UnbraceSid. NTLM failures
        /// return early because string 1 holds an account name. Any exception is logged and becomes
        /// null.
        /// </summary>
        private SecurityIdentifier GetSid()
        {
            try
            {
                var account = string.Empty;
                if (DCSpy.EvKerberosLogonFailure.Contains(EventID))
                {
                    account = InsertionStrings[1];
                }
                if (DCSpy.EvNtlmLogonFailure.Contains(EventID))
                {
                    // NTLM events carry a name rather than a SID, so it is resolved against the
                    // controller that logged the event.
                    return new NTAccount(InsertionStrings[1]).GetSid(DCName);
                }
                if (DCSpy.EvAccLockout.Contains(EventID) ||
                    DCSpy.EvAccUnlocked.Contains(EventID))
                {
                    account = InsertionStrings[2];
                }
                return new SecurityIdentifier(ALService.UnbraceSid(account));
            }catch(Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
                return null;
            }
        }

        /// <summary>
        /// The first successful read caches the value in sidValue, and later reads rebuild the SID
        /// from that string. A null result is not cached, so the next read tries again.
        /// </summary>
        public SecurityIdentifier Sid
        {
            get
            {
                if (!string.IsNullOrEmpty(sidValue))
                {
                    return new SecurityIdentifier(sidValue);
                }
                SecurityIdentifier result = GetSid();
                if (result == null) { return null; }
                sidValue = result.Value;
                return result;
            }
        }

        [DataMember]
        public string MonitoredObject { get; set; }
        
        /// <summary>
        /// Resolve DCName to Full DCName
        /// </summary>
        /// <param name="name">Домен контроллер, который породил данное событие</param>
        /// <returns></returns>
        private string GetDCName(string name)
        {
            try
            {
                // A name that already contains a dot is taken as fully qualified and returned
                // without any lookup.
                if (name.Split('.').Count() != 1)
                {
                    return name;
                }

                var ds = new DirectorySearcher();

                var nameParts = MonitoredObject.Split('.').Skip(1);
                var ldapPath = nameParts.Aggregate("LDAP://", (str, x) => str + "DC=" + x + ",");
                ldapPath = ldapPath.Remove(ldapPath.Count() - 1);

                // A monitored name with no domain part leaves the search in the default domain.
                if (nameParts.Any())
                    ds.SearchRoot = new DirectoryEntry(ldapPath);
                ds.PropertiesToLoad.Add("dNSHostName");
                ds.Filter = string.Format("(&(objectclass=computer)(name={0}))", EscapeLdapFilterValue(name));
                // When no computer matches, FindOne returns null and the indexer throws. The
                // exception is logged and the DNS fallback is tried.
                return (string)ds.FindOne().Properties["dNSHostName"][0];
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
            }

            try
            {
                // The DNS fallback returns the resolver's canonical host name. If this also fails,
                // the short name is returned unchanged.
                return System.Net.Dns.GetHostEntry(name).HostName;
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
            }

            return name;
        }

        /// <summary>
        /// Replaces the characters that carry meaning in an LDAP filter with a backslash and two
        /// hex digits, so a name such as "a*b" becomes "a\2ab" and cannot widen the search.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            var sb = new System.Text.StringBuilder();
            foreach (var ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*':  sb.Append(@"\2a"); break;
                    case '(':  sb.Append(@"\28"); break;
                    case ')':  sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default:   sb.Append(ch);     break;
                }
            }
            return sb.ToString();
        }
        #region Constructors -------------------------------------------------
        public DCSpyEventArgs()
        {
        }

        /// <summary>
        /// The order matters here: MonitoredObject must be assigned before GetDCName reads it, and
        /// FillClientInfo runs last because it reads the event ID, the insertion strings and
        /// DCName.
        /// </summary>
        public DCSpyEventArgs(long nEventCode,
                              uint nRecordNumber,
                              DateTime dtTimeWritten,
                              DateTime dtTimeGenerated,
                              string[] strsInsertionStrings,
                              string dcName,
                              string server)
        {
            this.nEventID                 = nEventCode;
            this.nRecordNumber            = nRecordNumber;
            this.dtTimeWritten            = dtTimeWritten;
            // Stored as UTC so that both constructors hold the generated time in the same form. A
            // value whose Kind is already Utc is left unchanged, so copying through this
            // constructor does not shift it twice.
            this.dtTimeGenerated          = dtTimeGenerated.ToUniversalTime();
            this.strsInsertionStrings     = strsInsertionStrings;
            this.MonitoredObject          = server;
            this.strDCName                = GetDCName(dcName);

            FillClientInfo();
        }



        public DCSpyEventArgs(ManagementBaseObject mbo, string server)
        {
            this.MonitoredObject = server;
            try
            {
                // Instance-creation notifications wrap the log record in TargetInstance. If
                // reading that property throws, the object passed in is read as the record itself.
                mbo = mbo.Properties["TargetInstance"].Value as ManagementBaseObject;
            }
            catch { }

            nEventID = Convert.ToInt32(mbo.Properties["EventCode"].Value);

            // The cast unboxes, so the WMI value must be a boxed uint or an InvalidCastException
            // leaves the constructor.
            nRecordNumber = (uint)mbo.Properties["RecordNumber"].Value;

            // WMI datetimes are strings in the form yyyymmddHHMMSS.ffffff followed by a sign and a
            // minute offset. The fraction and the offset are cut off here, so TimeWritten keeps
            // the 14 leading digits with an unspecified kind.
            string timeWritten = mbo.Properties["TimeWritten"].Value.ToString().Split('.')[0];
            var timeGen = mbo.Properties["TimeGenerated"].Value.ToString();


            dtTimeWritten = new DateTime(int.Parse(timeWritten.Substring(0, 4)),
                                          int.Parse(timeWritten.Substring(4, 2)),
                                          int.Parse(timeWritten.Substring(6, 2)),
                                          int.Parse(timeWritten.Substring(8, 2)),
                                          int.Parse(timeWritten.Substring(10, 2)),
                                          int.Parse(timeWritten.Substring(12, 2)));

            // The seventh argument takes the first three fraction digits, that is milliseconds.
            // The value is marked Utc before the offset correction below.
            dtTimeGenerated = new DateTime(int.Parse(timeGen.Substring(0, 4)),
                                            int.Parse(timeGen.Substring(4, 2)),
                                            int.Parse(timeGen.Substring(6, 2)),
                                            int.Parse(timeGen.Substring(8, 2)),
                                            int.Parse(timeGen.Substring(10, 2)),
                                            int.Parse(timeGen.Substring(12, 2)),
                                            int.Parse(timeGen.Substring(15, 3)),
                                            DateTimeKind.Utc);

            // Character 21 is the offset sign and characters 22 to 24 are the minutes. A "+180"
            // suffix subtracts 180 minutes and a "-060" suffix adds 60, which turns the local time
            // into UTC.
            var offsetSign = timeGen[21];
            var shift = int.Parse(timeGen.Substring(22, 3));
            if (!offsetSign.Equals('-'))
            {
                shift = -shift;
            }
            dtTimeGenerated = dtTimeGenerated.AddMinutes(shift);

            strDCName =
                    GetDCName((mbo.Properties["ComputerName"]).Value.ToString());

            // The as-cast yields null when the property is not a string array, and
            // FillClientInfo's logged exception handler then absorbs the failed index.
            strsInsertionStrings = mbo.Properties["InsertionStrings"].Value as string[];

            FillClientInfo();
        }

        private System.Net.IPHostEntry GetHostEntry(string ip)
        {
            try
            {
                return System.Net.Dns.GetHostEntry(ip);
            }
            catch (Exception ex)
            {
                var rgx = new System.Text.RegularExpressions.Regex(@"::ffff:(?<ip>\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3})");
                var match = rgx.Match(ip);
                if (match.Success)
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Can't resolve ipv6, resolving ipv4...");
                    var ipv4 = System.Net.IPAddress.Parse(match.Groups["ip"].Value);
                    return System.Net.Dns.GetHostEntry(ipv4);
                }
                throw ex;
            }
        }
        /// <summary>
        /// Fill client name, client pc.
        /// </summary>
        private void FillClientInfo()
        {
            try
            {
                ClientIP   = "";
                ClientName = "";
                // Both client fields are reset to empty first, so every event outside the
                // logon-failure set ends with empty client info.
                if (!DCSpy.EvLogonFailure.Contains(nEventID)) { return; }
                var index = 5;
                // The client address sits in insertion string 5, except for the Win2008 Kerberos
                // failure code, where it sits in string 6.
                if (nEventID == DCSpy.KerberosWin2008LogonFailure) { index = 6; }
                // NTLM failures carry a NetBIOS workstation name in string 2 rather than an
                // address, so the name is resolved and filled in separately.
                if (DCSpy.EvNtlmLogonFailure.Contains(nEventID))
                {
                    index = 2;
                    ResolveNetBiosClientName(InsertionStrings[index]);
                    return;
                }
                ClientIP   = InsertionStrings[index];
                // A loopback address means the client is the controller itself, so its resolved
                // name is used and no DNS lookup is made.
                if (CheckIsLoopback(ClientIP))
                {
                    ClientName = DCName;
                    return;
                }
                // If this lookup throws, ClientIP keeps the address and ClientName stays empty,
                // because the catch below only logs.
                var host   = GetHostEntry(ClientIP);
                ClientName = host.HostName;
            }catch(Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
            }
        }
        // Catch all exceptions for safety
        private static bool CheckIsLoopback(string ip)
        {
            try
            {
                System.Net.IPAddress address;
                // Text that does not parse as an address counts as not loopback.
                var parsed = System.Net.IPAddress.TryParse(ip, out address);
                if (!parsed)
                {
                    return false;
                }
                return System.Net.IPAddress.IsLoopback(address);
            }catch(Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
                return false;
            }
        }


        /// <summary>
        /// Tries to resolve client name and ip from netbios name passed.
        /// In case of failure leaves name as it then tries to resolve
        /// client ip. If it fails client ip filled with netbios name
        /// too.After successful name resolution resolved values written
        /// to ClientName, ClientIP fields.
        /// </summary>
        /// <param name="name">Netbios name to resolve</param>
        private void ResolveNetBiosClientName(string name)
        {
            // Leading and trailing backslashes are stripped, so "\\WS1" is looked up as "WS1".
            ClientName = name.Trim('\\');

            ClientIP = "";
            try
            {
                var host = System.Net.Dns.GetHostEntry(ClientName);
                var ips = host.AddressList;
                // Only the first address returned is kept, together with the resolver's canonical
                // name.
                var ip = ips.FirstOrDefault();
                if (ip != null)
                {
                    ClientIP = ip.ToString();
                    ClientName = host.HostName;
                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core,
                    "Cant find client ip or name. Sent name {0}. Exception: {1}", name, ex);
            }
            catch(Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
            }

            // When no address was found, the name is blanked and the raw name as passed,
            // backslashes included, is stored as the client IP.
            if (string.IsNullOrEmpty(ClientIP))
            {
                ClientName = "";
                ClientIP = name;
            }
        }
        #endregion
    }
}
