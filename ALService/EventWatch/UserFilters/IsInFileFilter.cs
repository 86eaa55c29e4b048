/*
 * Decides whether a user, given by SID, passes a notify-list filter read from a text file in the
 * service directory. Each non-comment line of the file is a wildcard pattern matched, ignoring
 * case, against the account name resolved from the SID. A missing file, a file with no entries, or
 * any read failure lets every user pass, so the filter only narrows once a real list exists.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;

namespace ALService.EventWatch.UserFilters
{
    internal class IsInFileFilter : IUserFilter
    {
        private readonly string fileName;

        public IsInFileFilter(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// Returns true unless the file holds at least one entry and no trimmed line matches the
        /// user.
        /// </summary>
        public bool Satisfies(SecurityIdentifier sid)
        {
            try
            {
                string filePath = Path.Combine(ProgramInfo.ServiceDirectoryPath, fileName);
                bool doesFileExist = File.Exists(filePath);
                TraceLog.Instance.TraceInformation(TraceSubsystem.NotifyListExtended,
                    "File {1} exists : {0}",
                    doesFileExist,
                    filePath);

                // No file means no restriction.
                if (!doesFileExist)
                    return true;
                
                // Lines are trimmed here so an indented "#" still counts as a comment in the
                // validity check.
                var fileLines = File.ReadAllLines(filePath).Select(x => x.Trim()).ToArray();
                bool isValidNotifyList = IsNotifyListValid(fileLines);
                // The length check keeps an empty file from indexing element -1.
                TraceLog.Instance.TraceInformation(TraceSubsystem.NotifyListExtended,
                    "List is valid = {0}, FileLines count {1}. Last line is {2}",
                    isValidNotifyList,
                    fileLines.Length,
                    fileLines.Length == 0 ? "<empty>" : fileLines[fileLines.Length - 1]);

                // A file of only blank and "#" lines is treated like a missing one.
                if (!isValidNotifyList)
                    return true;
                    
                bool result= fileLines
                    .Any(x => IsCorrespondingRecord(sid, x));
                TraceLog.Instance.TraceInformation(TraceSubsystem.NotifyListExtended,"Result: {0}",result);
                return result;
            }
            catch (Exception e)
            {
                // Any read failure falls back to passing the user.
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
                return true;
            }
        }

        private static bool IsNotifyListValid(string[] strings)
        {
            return strings
                .Any(x => !string.IsNullOrEmpty(x) && !x.StartsWith("#"));
        }

        /// <summary>
        /// Only ? and * become wildcards, everything else is literal; "adm?n*" becomes "^adm.n.*$".
        /// </summary>
        private static string WildcardsToRegex(string str)
        {
            return "^" + Regex
                .Escape(str)
                .Replace("\\?", ".")
                .Replace("\\*", ".*") +
                "$";
        }

        private static bool IsCorrespondingRecord(SecurityIdentifier sid, string record)
        {
            record = record.Trim();
            if (record.StartsWith("#"))
                return false;

            try
            {
                // The SID is resolved again for each record checked.
                NTAccount ntAccount =
                    new NTAccount(ALInfo.Instance.ResolveSID(sid.Value));
                    
                string regex = WildcardsToRegex(record);
                bool regexResult=Regex.IsMatch(ntAccount.Value, 
                    regex,
                    RegexOptions.IgnoreCase);
                TraceLog.Instance.TraceInformation(TraceSubsystem.NotifyListExtended,
                    "IsCorrespondingRecord. User: {0}, Record: {1}, Regex: {2}, RegexResult {3}",
                    ntAccount.Value,record,regex,regexResult);
                return regexResult;
            }
            catch (Exception e)
            {
                // A failed record counts as no match, so Any moves on to the next line.
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, "Searching {1} in notify list... {0}", e,
                    sid.Value);
            }

            return false;
        }
    }
}
