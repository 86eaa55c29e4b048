/*
 * Parses a Content-Disposition value into its type and a parameter map. For attachment;
 * filename="a.txt", Type becomes Attachment and Headers["filename"] holds a.txt after
 * DecodeString.
 */
using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class ContentDisposition
    {
        public MIMEMessageContentDisposition Type;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();

        public void ParseContentType(string val)
        {
            string[] typeArr = val.Split(';');
            // Only inline and attachment set Type; any other first token leaves it unchanged.
            switch (typeArr[0].ToLower())
            {
                case "inline":
                    Type = MIMEMessageContentDisposition.Inline;
                    break;
                case "attachment":
                    Type = MIMEMessageContentDisposition.Attachment;
                    break;
            }
            for (int i = 1; i < typeArr.Length; i++)
            {
                int sepIndex = typeArr[i].IndexOf('=');
                // A segment with no '=' or starting with '=' is skipped. Keys are lowercased, and
                // a repeated key keeps its last value.
                if (sepIndex > 0)
                {
                    string key = typeArr[i].Substring(0, sepIndex).Trim('\t', '\r', '\n', ' ').ToLower();
                    string value = typeArr[i].Substring(sepIndex + 1).Trim('\t', '\r', '\n', ' ', '\"');
                    Headers[key] = MIMEMessageBodyContainer.DecodeString(value);
                }
            }
        }
    }
}
