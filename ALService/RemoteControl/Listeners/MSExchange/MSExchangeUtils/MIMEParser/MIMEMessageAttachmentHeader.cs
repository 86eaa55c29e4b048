using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEMessageAttachmentHeader : MIMEPartHeader
    {
        ContentDisposition disposition = new ContentDisposition();
        public ContentDisposition ContentDisposition
        {
            get { return disposition; }
            protected set { disposition = value; }
        }

        /// <summary>
        /// Copies the general header into this one, then re-parses every field so disposition and
        /// content-id get their special handling.
        /// </summary>
        public MIMEMessageAttachmentHeader(MIMEPartHeader hd)
        {
            MIMEPartHeader self = this;
            Fill(hd, ref self);

            foreach (KeyValuePair<string, string> kvp in hd.Data)
                ParseNSave(kvp.Key, kvp.Value);
        }

        public string ContentID
        {
            get
            {
                if (!Data.ContainsKey("content-id"))
                    return null;
                return Data["content-id"];
            }
        }

        /// <summary>
        /// The disposition filename wins over the content-type name; empty string when neither
        /// exists.
        /// </summary>
        public string FileName
        {
            get
            {
                if (disposition.Headers.ContainsKey("filename"))
                    return disposition.Headers["filename"];
                if (!ContentType.Headers.ContainsKey("name"))
                    return string.Empty;
                return ContentType.Headers["name"];
            }
        }

        protected override sealed void ParseNSave(string key, string val)
        {
            switch (key.ToLower())
            {
                case "content-disposition":
                    disposition.ParseContentType(val);
                    break;
                case "content-id":
                    // Angle brackets and spaces are stripped so content-id matches references such
                    // as "cid:" links.
                    base.ParseNSave(key, val.Trim(new char[] { '<', '>', ' ' }));
                    break;
                default:
                    base.ParseNSave(key, val);
                    break;
            }
        }
    }
}
