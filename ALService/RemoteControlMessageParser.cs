/*
 * Extracts an account name and an unlock password from a remote-control message body. It returns
 * an Unlock result only when both are found, and an Unknown result with empty fields otherwise.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace ALService
{
    class RemoteControlMessageParser : IRemoteControlMessageParser
    {
        public RemoteControlMessageParseResult Parse(string msg, bool isHtml = false)
        {
            RemoteControlMessageParseResult result = new RemoteControlMessageParseResult("", "", RemoteControlMessageParseResult.TaskType.Unknown);

            // Both patterns match case-insensitively. The account may contain word characters,
            // backslash, dot, hyphen and dollar.
            const string accountnamePattern = @"Account Name:[ ]*(?<account>[\w\\\.\-$]*)";
            var unlockpassPattern = @"UNLOCK:[\s]*(?<password>[^\n^\s]*)";

            if (isHtml)
            {
                // In HTML the password also stops at '<', so a following tag is not included.
                unlockpassPattern = @"UNLOCK:[\s]*(?<password>[^\n^<^\s]*)";
            }

            var accountMatch = new Regex(accountnamePattern, RegexOptions.IgnoreCase).Match(msg);
            var unlockMatch = new Regex(unlockpassPattern, RegexOptions.IgnoreCase).Match(msg);

            if (accountMatch.Success && unlockMatch.Success)
            {
                string accountName = accountMatch.Groups["account"].Value.Trim(new[] { '.', ' ', '\n', '\t' });
                string unlock = unlockMatch.Groups["password"].Value.TrimEnd(System.Environment.NewLine.ToArray()).Trim();

                if (isHtml)
                {
                    // Entities such as &amp; in an HTML body are decoded after extraction.
                    unlock = HttpUtility.HtmlDecode(unlock);
                }

                result = new RemoteControlMessageParseResult(accountName, unlock, RemoteControlMessageParseResult.TaskType.Unlock);
            }

            return result;
        }
    }
}
