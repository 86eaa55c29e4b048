/*
 * Extracts failed-logon details from Windows Security event records, given an event id and its
 * insertion strings. Event 4625 is read at fixed string positions, and ids 529–537 and 539 at
 * other positions; any other id yields an empty or zero result. The public methods swallow
 * exceptions from short arrays or bad numbers and return "", 0 or null. Because of that, callers
 * can't tell a parse failure from an absent value. The static constructor fills two lookup tables
 * that turn sub-status codes and "%%" message codes into Reasons texts. ConvertDateToWmiDate is a
 * DateTime extension that builds WMI datetime strings for queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using ALService.Infrastructure;

namespace ALService.EventWatch.ProcessFinding
{
    static internal class EventIdsHelper
    {
        /// <summary>
        /// Sub-status codes that event 4625 carries at insertion index 9. The static constructor
        /// maps each one to a Reasons text.
        /// </summary>
        enum SubStatuses : uint
        {
            UserNotExists   = 0xC0000064,
            WrongPassword   = 0xC000006A,
            Locked          = 0xC0000234,
            Disabled        = 0xC0000072,
            WrongTime       = 0xC000006F,
            WorkstationRestrict = 0xC0000070,
            AccountExpired  = 0xC0000193,
            PasswordExpired = 0xC0000071,
            AsyncClocks     = 0xC0000133,
            PasswordChangingRequired = 0xC0000224,
            WinBug = 0xC0000225,
            LogonRights     = 0xC000015B,
        }

        /// <summary>
        /// Id of the newer failed-logon event. The win2008_ constants below are zero-based indexes
        /// into its insertion strings.
        /// </summary>
        const long WIN2008EventID = 4625;
        const int win2008_Reason      = 8;
        const int win2008_SubStatus   = 9;
        const int win2008_LogonType   = 10;
        const int win2008_ProcessId   = 17;
        const int win2008_ProcessName = 18;

        const int win2008_UserName = 5;
        const int win2008_Domain = 6;

        /// <summary>
        /// Indexes into the insertion strings of the older ids in WIN2003EventIDs. These ids have
        /// no process-name or sub-status position.
        /// </summary>
        const int win2003_ProcessId = 9;
        const int win2003_LogonType = 2;

        const int win2003_UserName = 0;
        const int win2003_Domain = 1;

        /// <summary>
        /// Fixed fractional-seconds part of the WMI date (a dot and six zeros), so sub-second
        /// precision is always dropped.
        /// </summary>
        const string milliseconds = ".000000";

        /// <summary>
        /// The ten older failed-logon ids. GetWin2003Reason has one case for each.
        /// </summary>
        private static readonly long[] WIN2003EventIDs = new long[] { 529, 530, 531, 532, 533, 534, 535, 536, 537, 539 };

        /// <summary>
        /// Filled once in the static constructor and only read afterwards, which Dictionary
        /// supports from several threads when there is no writer.
        /// </summary>
        static readonly Dictionary<uint, string> subStatusDictionary = new Dictionary<uint, string>();
        static readonly Dictionary<string, string> reasons = new Dictionary<string, string>();

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each sub-status and reason code may appear
        /// here only once.
        /// </summary>
        static EventIdsHelper()
        {
            subStatusDictionary.Add((uint)SubStatuses.AccountExpired,  Reasons.AccountExpired);
            subStatusDictionary.Add((uint)SubStatuses.AsyncClocks,     Reasons.AsyncClocks);
            subStatusDictionary.Add((uint)SubStatuses.Disabled,        Reasons.Disabled);
            subStatusDictionary.Add((uint)SubStatuses.Locked,          Reasons.Locked);
            subStatusDictionary.Add((uint)SubStatuses.LogonRights,     Reasons.LogonRights);
            subStatusDictionary.Add((uint)SubStatuses.PasswordChangingRequired, Reasons.PasswordChangingRequired);
            subStatusDictionary.Add((uint)SubStatuses.PasswordExpired, Reasons.PasswordExpired);
            subStatusDictionary.Add((uint)SubStatuses.UserNotExists,   Reasons.UserNotExists);
            subStatusDictionary.Add((uint)SubStatuses.WinBug,          Reasons.WinBug);
            subStatusDictionary.Add((uint)SubStatuses.WorkstationRestrict, Reasons.WorkstationRestriction);
            subStatusDictionary.Add((uint)SubStatuses.WrongPassword,   Reasons.WrongPassword);
            subStatusDictionary.Add((uint)SubStatuses.WrongTime,       Reasons.WrongTime);

            reasons.Add(Reasons.PAccountLockedOutCode,  Reasons.PAccountLockedOut);
            reasons.Add(Reasons.PInvLogonCode,          Reasons.PInvLogon);
            reasons.Add(Reasons.PLogonTypeRightsCode,   Reasons.PLogonTypeRights);
        }

        /// <summary>
        /// Dispatches on the id. 4625 decodes from the insertion strings, the older ids map from
        /// the id alone, and any other id or any exception yields an empty string.
        /// </summary>
        public static string GetReason(long id, string[] insStrings)
        {
            try
            {
                if (id == WIN2008EventID)
                {
                    return GetWin2008Reason(insStrings);
                }
                else if (WIN2003EventIDs.Contains(id))
                {
                    return GetWin2003Reason(id);
                }
            }
            catch
            { }

            return "";
        }

        /// <summary>
        /// Only event 4625 carries a process name (index 18). Older ids and any failure return an
        /// empty string.
        /// </summary>
        public static string GetProcessName(long id, string[] insStrings)
        {
            try
            {
                if (id == WIN2008EventID)
                {
                    return insStrings[win2008_ProcessName];
                }
            }
            catch
            { }
            return "";
        }

        /// <summary>
        /// Reads index 17 for 4625 or index 9 for older ids through ParseHex, so both "0x1f4" and
        /// "500" give 500. An unknown id or unparsable text gives 0.
        /// </summary>
        public static uint GetProcessId(long id, string[] insStrings)
        {
            try
            {
                if (id == WIN2008EventID)
                {
                    return ParseHex(insStrings[win2008_ProcessId]);
                }
                else if (WIN2003EventIDs.Contains(id))
                {
                    return ParseHex(insStrings[win2003_ProcessId]);
                }
            }
            catch
            { }

            return 0;
        }

        /// <summary>
        /// Maps the numeric logon type at index 10 (4625) or index 2 (older ids) to a Reasons text.
        /// Anything unmatched gives an empty string.
        /// </summary>
        public static string GetLogonType(long id, string[] insStrings)
        {
            try
            {
                if (id == WIN2008EventID)
                {
                    return GetLogonType(insStrings[win2008_LogonType]);
                }
                else if (WIN2003EventIDs.Contains(id))
                {
                    return GetLogonType(insStrings[win2003_LogonType]);
                }
            }
            catch
            { }
            return "";
        }

        public static bool IsLogonFailedEvent(long id)
        {
            return (id == WIN2008EventID) || WIN2003EventIDs.Contains(id);
        }

        /// <summary>
        /// Asks Windows to translate the event's domain and user name into a SID. An empty name or
        /// domain, an unknown id, or a failed translation (traced as a warning) returns null.
        /// </summary>
        public static SecurityIdentifier GetSid(long id, string[] insStrings)
        {
            try
            {
                string userName = "";
                string domain   = "";

                if (id == WIN2008EventID)
                {
                    userName = insStrings[win2008_UserName];
                    domain   = insStrings[win2008_Domain];
                }
                // Not an else-if, but the two id sets are disjoint, so at most one branch assigns.
                if (WIN2003EventIDs.Contains(id))
                {
                    userName = insStrings[win2003_UserName];
                    domain   = insStrings[win2003_Domain];
                }

                if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(domain))
                {
                    return null;
                }
                return new NTAccount(domain, userName).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds a CIM datetime of the form yyyymmddHHMMSS.000000sUUU in local time, where UUU is
        /// the UTC offset in minutes. At UTC−5 the offset is −300 and the string ends "-300"; at
        /// UTC+1 it ends "+060".
        /// </summary>
        public static string ConvertDateToWmiDate(this DateTime date)
        {
            // Converts to local time first because the offset appended below is the local zone's.
            // ToLocalTime treats a DateTime of Unspecified kind as UTC.
            date = date.ToLocalTime();

            //WMI requires a strict date\time format which includes a timezone offset in minutes.
           
            var dateStr = new System.Text.StringBuilder();
            // Each Insert lands at the current end of the builder, so these indexes hold only if
            // the year has four digits and every other part two.
            dateStr.Insert(0, date.Year.ToString());

            dateStr.Insert(4, CreateCorrectNumber(date.Month));

            dateStr.Insert(6, CreateCorrectNumber(date.Day));

            dateStr.Insert(8, CreateCorrectNumber(date.Hour));

            dateStr.Insert(10, CreateCorrectNumber(date.Minute));

            dateStr.Insert(12, CreateCorrectNumber(date.Second));

            dateStr.Insert(14, milliseconds);

            // The offset is taken for the converted date itself, so the daylight-saving state at
            // that moment is reflected.
            var tz = (int)TimeZone.CurrentTimeZone.GetUtcOffset(date).TotalMinutes;

            dateStr.Insert(21, tz < 0 ? '-' : '+');

            // Drops the sign, which is already written, and pads to three digits: 60 becomes
            // "060", and 0 becomes "000" after a "+".
            var offsetText = tz.ToString().Trim(new char[] { '-' });
            var offsetChars = offsetText.PadLeft(3, '0').ToCharArray();

            dateStr.Insert(22, offsetChars);

            return dateStr.ToString();
        }


        /// <summary>
        /// Zero-pads a one-digit value, so 7 becomes "07". Values already two characters long pass
        /// through unchanged.
        /// </summary>
        private static string CreateCorrectNumber(int valueToAnalyze)
        {
            var valueStr = valueToAnalyze.ToString();
            if (valueStr.Length != 2)
            {
                return new string(new char[2] { '0', valueStr[0] });
            }
            return valueStr;
        }

        /// <summary>
        /// TryParse leaves 0 on failure, which matches no case and gives an empty string. Types 0,
        /// 1 and 6 also return empty.
        /// </summary>
        private static string GetLogonType(string logonTypeText)
        {
            int logonType = 0;
            int.TryParse(logonTypeText, out logonType);

            switch (logonType)
            {
                case 2:  return Reasons.LTInteractive;
                case 3:  return Reasons.LTNetwork;
                case 4:  return Reasons.LTBatch;
                case 5:  return Reasons.LTService;
                case 7:  return Reasons.LTUnlock;
                case 8:  return Reasons.LTNetworkClearText;
                case 9:  return Reasons.LTNewCredentials;
                case 10: return Reasons.LTRemoteInt;
                case 11: return Reasons.LTCachedInt;
            }
            return "";
        }

        /// <summary>
        /// Older events encode the reason in the id itself, with one Reasons text per id in
        /// WIN2003EventIDs.
        /// </summary>
        private static string GetWin2003Reason(long id)
        {
            switch (id)
            {
                case 529:   return Reasons.Reason529;
                case 530:   return Reasons.Reason530;
                case 531:   return Reasons.Reason531;
                case 532:   return Reasons.Reason532;
                case 533:   return Reasons.Reason533;
                case 534:   return Reasons.Reason534;
                case 535:   return Reasons.Reason535;
                case 536:   return Reasons.Reason536;
                case 537:   return Reasons.Reason537;
                case 539:   return Reasons.Reason539;
            }
            return "";
        }

        /// <summary>
        /// Text containing an 'x' is read as hexadecimal, so "0xC000006A" gives 3221225578;
        /// anything else is read as decimal. Either path may throw, and every caller catches it.
        /// </summary>
        private static uint ParseHex(string str)
        {
            if (str.Contains('x'))
            {
                return Convert.ToUInt32(str, 16);
            }
            return uint.Parse(str);
        }

        /// <summary>
        /// Tries the more specific sub-status at index 9 first. If it is empty, unparsable or not
        /// in the table, falls back to the reason at index 8 and translates "%%"-prefixed codes.
        /// </summary>
        private static string GetWin2008Reason(string[] insStrings)
        {
            string substatusString = insStrings[win2008_SubStatus];

            uint substatus;
            try
            {
                if (!string.IsNullOrEmpty(substatusString))
                {
                    substatus = ParseHex(substatusString);

                    if (subStatusDictionary.ContainsKey(substatus))
                    {
                        return subStatusDictionary[substatus];
                    }
                }
            }
            catch
            { }

            // Outside the try, so a missing index 8 or a null reason throws up to GetReason, which
            // returns an empty string.
            var reason = insStrings[win2008_Reason];
            if (reason.StartsWith("%%"))
            {
                return ReplacePercentReason(reason);
            }
            return reason;
        }

        /// <summary>
        /// Unknown codes are traced and returned unchanged, so the caller may see the raw "%%"
        /// text.
        /// </summary>
        private static string ReplacePercentReason(string reason)
        {
            if (reasons.ContainsKey(reason))
            {
                return reasons[reason];
            }

            TraceLog.Instance.TraceWarning(TraceSubsystem.ProcessFinding, "Found unknown reason: {0}", reason);

            return reason;
        }
    }
}
