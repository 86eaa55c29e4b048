using System;
using System.Collections.Generic;
using System.Linq;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
    {
    /// <summary>
    /// Holds the body of a MIME message. LoadFromLines walks nested alternative and related parts
    /// and stores each text or HTML body by format, keeps inline attachments by content ID and
    /// hands other attachments back to the caller. The indexer returns the body in a requested
    /// format and converts it from the other format when only that one is stored. HTML output has
    /// its "cid:" references replaced by links that callers set through SetInlineContentLink.
    /// </summary>
    public class MIMEMessageBodyContainer
        {
        /// <summary>
        /// Inline attachments keyed by content ID; Add throws on a repeated ID.
        /// </summary>
        readonly Dictionary<string, MIMEMessageAttachment> inlines = new Dictionary<string, MIMEMessageAttachment>();
        readonly Dictionary<string, string> inlineLinks = new Dictionary<string, string>();

        readonly SortedDictionary<BodyFormatType, string> pData =
            new SortedDictionary<BodyFormatType, string>();

        private const string ERRBADBODYPART = "Unsupported mime message part recived by body container.";
        private const string ERRNOBOUNDARY = "Boundary line in alternative container excepted.";

        /// <summary>
        /// Attachments that are not inline are returned through upperLewelParts; the overload below
        /// drops them.
        /// </summary>
        public static MIMEMessageBodyContainer Extract(
            MIMEDocumentStreamReader lines, MIMEPartHeader hd, out List<MIMEMessageAttachment> upperLewelParts)
            {
            MIMEMessageBodyContainer rslt = new MIMEMessageBodyContainer();

            upperLewelParts = new List<MIMEMessageAttachment>();

            rslt.LoadFromLines(lines, hd, ref upperLewelParts);

            return rslt;
            }

        public static MIMEMessageBodyContainer Extract(MIMEDocumentStreamReader lines, MIMEPartHeader hd)
            {
            MIMEMessageBodyContainer rslt = new MIMEMessageBodyContainer();

            List<MIMEMessageAttachment> upperLewelParts = new List<MIMEMessageAttachment>();

            rslt.LoadFromLines(lines, hd, ref upperLewelParts);

            return rslt;
            }

        //lazy calculated content.
        public string this[BodyFormatType index]
            {
            // HTML falls back to HTML generated from the text and then to an empty page; Text and
            // Unknown fall back to text taken from the HTML and then to an empty string; any other
            // format gives null.
            get
                {
                switch (index)
                    {
                    case BodyFormatType.HTML:
                        if (IsBodyForamtPresent(BodyFormatType.HTML)) return GetResultHTML();

                        if (IsBodyForamtPresent(BodyFormatType.Text))
                            return HTMLGenerator.GenerateHTML(pData[BodyFormatType.Text]);

                        return HTMLGenerator.EmptyHTML();
                    case BodyFormatType.Unknown:
                    case BodyFormatType.Text:
                        if (IsBodyForamtPresent(BodyFormatType.Text)) return pData[BodyFormatType.Text];

                        if (IsBodyForamtPresent(BodyFormatType.HTML))
                            return HTMLGenerator.TextFromHTML(pData[BodyFormatType.HTML]);
                        return "";
                    default: 
                        return null;
                    }
                }
            set
                {
                pData[index] = value;
                }
            }

        string GetResultHTML()
            {
            string toConvert = pData[BodyFormatType.HTML];

            // Every "cid:ID" whose ID has a registered link is replaced by that link, and the rest
            // stay as they are; with img1 linked to "a.png", "src=cid:img1" becomes "src=a.png".
            return InlineContentIDs.Aggregate(toConvert,
                (current, s) => current.Replace("cid:" + s, inlineLinks.ContainsKey(s) ? inlineLinks[s] : "cid:" + s));
            }

        public bool IsBodyForamtPresent(BodyFormatType format)
            {
            return pData.ContainsKey(format);
            }

        /// <summary>
        /// Loads body from body part container
        /// </summary>
        /// <param name="lines"></param>
        protected void LoadData(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
            {
            string data = null;

            // For an encoding not listed here, data stays null and is still stored as that
            // format's body.
            switch (mph.Encoding)
                {
                case ContentEncoding.Base64:
                    MIMEMessageBase64Part base64 = MIMEMessageBase64Part.Extract(lines, mph);
                    data = base64.Decode();
                    break;
                case ContentEncoding.Binary:
                    MIMEMessageBodyPart binary = MIMEMessageBodyPart.Extract(lines, mph);
                    data = binary.Text;
                    break;
                case ContentEncoding.QuotedPrintable:
                    MIMEMessageQuotedPrintablePart qp = MIMEMessageQuotedPrintablePart.Extract(
                        lines,
                        mph);
                    data = qp.Data;
                    break;
                }

            // Bodies of any other content type are decoded and then dropped.
            switch (mph.ContentType.Type)
                {
                case MIMEMessageContentType.HTML:
                    this[BodyFormatType.HTML] = data;
                    break;
                case MIMEMessageContentType.Text:
                    this[BodyFormatType.Text] = data;
                    break;
                }
            }

        protected void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader hd, ref List<MIMEMessageAttachment> upperLewelParts)
            {
            MIMEPartHeader mph = hd;

            switch (mph.ContentType.Type)
                {
                case MIMEMessageContentType.Alternative:
                case MIMEMessageContentType.Relative:

                    // Moves past the container's own header before looking for the first boundary.
                    lines.ReadLine();

                    while (true)
                        {
                        // The closing boundary "--B--" ends the container; running out of input
                        // without it also ends it, without an error.
                        if (lines.CachedString != "--" + hd.Boundary + "--")
                            {
                            if (lines.EOF) return;
                            }
                        else break;

                        if (!lines.CachedString.StartsWith("--" + hd.Boundary))
                            {
                            throw new MIMEParserException(ERRNOBOUNDARY);
                            }

                        // Each nested part is read with this container's header as its parent and
                        // is handled by the same method, so nesting can go to any depth.
                        mph = MIMEPartHeader.Extract(lines, hd);
                        LoadFromLines(lines, mph, ref upperLewelParts);

                        // Skips empty lines after a part so that the next check sees the next
                        // boundary.
                        while (lines.ReadLine() == "" && !lines.EOF) { }
                        }

                    break;

                case MIMEMessageContentType.Text:
                case MIMEMessageContentType.HTML:
                    LoadData(lines, mph);
                    break;

                case MIMEMessageContentType.Att:
                    MIMEMessageAttachment att = MIMEMessageAttachment.Extract(
                        lines,
                        new MIMEMessageAttachmentHeader(mph));

                    // An attachment without a content ID cannot be referenced inline, so it goes
                    // only to the caller's list.
                    if (att.ContentID == null)
                        {
                        upperLewelParts.Add(att);
                        break;
                        }

                    inlines.Add(att.ContentID, att);
                    // An inline part marked as an attachment is kept in both places.
                    if (att.ContentDisposition == MIMEMessageContentDisposition.Attachment) upperLewelParts.Add(att);

                    break;
                default: 
                    throw new MIMEParserException(ERRBADBODYPART);
                }
            }

        #region "Public API"

        public bool IsInlineDataPresent => inlines.Count > 0;

        public string[] InlineContentIDs
            {
            get
                {
                // Returns a copy of the keys, so later changes to the inline set do not affect it.
                string[] rslt = new string[inlines.Keys.Count]; inlines.Keys.CopyTo(rslt, 0);
                return rslt;
                }
            }

        /// <summary>
        /// Links for content IDs that are not known are ignored; a second call replaces the first
        /// link.
        /// </summary>
        public void SetInlineContentLink(string contentID, string link)
            {
            if (inlines.ContainsKey(contentID))
                {
                inlineLinks[contentID] = link;
                }
            }

        public MIMEMessageAttachment GetInlineData(string contentID)
            {
            if (inlines.ContainsKey(contentID))
                {
                return inlines[contentID];
                }
            return null;
            }

        public bool RegAttachment(MIMEMessageAttachment att)
            {
            if (att.ContentID == null) return false;
            // Uses the HTML body, which may be generated from the text; the method returns false
            // on every path.
            if (this[BodyFormatType.HTML].Contains("cid:" + att.ContentID))
                {
                inlines.Add(att.ContentID, att);
                }
            return false;
            }

        #endregion

        /// <summary>
        /// Decodes encoded words of the form =?charset?B|Q?text?=. For "=?utf-8?B?QUJD?=",
        /// middlePos is 7, the text starts at 10 and its length is 16-7-5 = 4, giving "QUJD". Plain
        /// words are joined with single spaces, encoded words are appended with no space before
        /// them, and a word with any other transfer letter is dropped.
        /// </summary>
        public static string DecodeString(string data)
            {
            string rslt = "";

            string[] words = data.Split(new[] { ' ', '\t' });

            foreach (string s in words)
                {
                if (s.StartsWith("=?"))
                    {
                    if (s.Trim() == "") continue;

                    int middlePos = s.IndexOf('?', 2);

                    string strEncoding = s.Substring(2, middlePos - 2);
                    System.Text.Encoding enc = System.Text.Encoding.GetEncoding(strEncoding);

                    char transferType = char.ToLower(s[middlePos + 1]);
                    int fixupLen = 3; if (s.EndsWith("?=")) fixupLen += 2;

                    switch (transferType)
                        {
                        case 'b':
                            rslt += MIMEMessageBase64Part.DecodeString(s.Substring(middlePos + 3, s.Length - middlePos - fixupLen), enc);
                            break;
                        case 'q':

                            rslt += MIMEMessageQuotedPrintablePart.DecodeString(s.Substring(middlePos + 3, s.Length - middlePos - fixupLen),
                                enc);
                            break;
                        }
                    }
                else
                    {
                    if (!string.IsNullOrEmpty(rslt) && !string.IsNullOrEmpty(s)) rslt += " ";
                    rslt += s;
                    }
                }
            return rslt;
            }
        }
    }
