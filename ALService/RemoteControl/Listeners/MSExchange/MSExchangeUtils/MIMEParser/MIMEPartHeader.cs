/*
 * Reads the header block of one MIME part from a line reader. It keeps the part's content type,
 * its other header fields and the boundary that separates it from sibling parts. A part may begin
 * with a boundary line inherited from its parent, and a closing boundary that matches the parent's
 * marks the end of the parent's parts. Continuation lines are folded into their field and keys are
 * lowercased; content-type goes to the ContentType parser instead of Data. Boundary lookup walks
 * up through parent headers, and a charset name the framework rejects is retried by
 * case-insensitive lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEPartHeader
    {
        protected string ParentContainerBoundary { get; private set; }

        protected bool IsEndParentContainerBoundary { get; private set; } 

        private MIMEPartHeader pParentHeader = null;

        /// <summary>
        /// Parses one header from the reader's current position and links it to parentHd for
        /// boundary lookup.
        /// </summary>
        public static MIMEPartHeader Extract(MIMEDocumentStreamReader lines, MIMEPartHeader parentHd)
        {
            MIMEPartHeader hd = new MIMEPartHeader();
            hd.LoadFromLines(lines, parentHd);
            return hd;
        }

        private readonly Dictionary<string, string> data = new Dictionary<string, string>();

        public Dictionary<string, string> Data { get { return data; } }

        /// <summary>
        /// Uses the content type's charset parameter. If GetEncoding rejects the name, a
        /// case-insensitive match is tried; with no charset or no match, the system default
        /// encoding is returned.
        /// </summary>
        public Encoding Charset
        {
            get
            {
                if (type.Headers.ContainsKey("charset"))
                {
                    var encName = type.Headers["charset"];
                    try
                    {
                        return System.Text.Encoding.GetEncoding(encName);
                    }
                    catch
                    {
                        return GetEncoding(encName);
                    }
                }
                return System.Text.Encoding.Default;
            }
        }

        private ContentType type = new ContentType();

        public ContentType ContentType { get { return type; } protected set { type = value; } }

        public ContentEncoding Encoding
        {
            get
            {
                // Missing or unrecognised transfer encodings are treated as binary. Values are
                // matched in any letter case.
                var enc = ContentEncoding.Binary;
                if (data.ContainsKey("content-transfer-encoding"))
                    switch (data["content-transfer-encoding"].ToLower())
                    {
                        case "base64":
                            enc = ContentEncoding.Base64;
                            break;
                        case "quoted-printable":
                            enc = ContentEncoding.QuotedPrintable;
                            break;
                        case "binary":
                            enc = ContentEncoding.Binary;
                            break;
                    }

                return enc;
            }
        }

        protected virtual void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader parentHd)
        {
            pParentHeader = parentHd;
            bool pastBlankLine = false;
            string line;
            // A leading "--" line is the boundary before this part. "--abc--" (7 characters) gives
            // Substring(2, 3) = "abc" and marks a closing boundary, while "--abc" gives "abc". Any
            // other first line is pushed back to be read as a header.
            if ((line = lines.ReadLine()).StartsWith("--"))
            {
                if (lines.CachedString.EndsWith("--"))
                {
                    ParentContainerBoundary = lines.CachedString.Substring(2, lines.CachedString.Length - 4);
                    IsEndParentContainerBoundary = true;
                }
                else
                    ParentContainerBoundary = lines.CachedString.Substring(2);
            }
            else
                lines.GoBackToCachedString();

            // A closing boundary equal to the parent's boundary means there are no further parts.
            // The header becomes EndOfPart and one more line is consumed.
            if (IsEndParentContainerBoundary && parentHd != null && parentHd.Boundary == ParentContainerBoundary)
            {
                type.Type = MIMEMessageContentType.EndOfPart;
                lines.ReadLine();
                return;
            }

            while (!lines.EOF)
            {
                string headerLine = lines.ReadLine();
                // Lines that start with a tab or space continue the previous field and are joined
                // to it with a single space.
                while (!lines.EOF && (lines.NextLineFirstChar == '\t' || lines.NextLineFirstChar == ' '))
                {
                    headerLine = headerLine + " " + lines.ReadLine().Trim('\t');
                }

                // Recomputed on every line because a content-type parsed earlier in this loop can
                // supply the boundary.
                string boundary = Boundary;
                // A blank line ends a plain header. For a multipart header it only stops field
                // parsing, and lines are skipped until the part's boundary line.
                if (headerLine == "")
                {
                    if (type.Boundary == null)
                        break;
                    else
                    {
                        pastBlankLine = true;
                    }

                }
                if (boundary != null && headerLine == "--" + boundary)
                {
                    // The boundary line is pushed back so that the next part's header reads it as
                    // its opening line.
                    lines.GoBackToCachedString();
                    break;
                }
                if (headerLine.StartsWith("--") && boundary != null && headerLine.Substring(2) == boundary)
                    break;

                if (!pastBlankLine)
                {
                    // A line without a colon is stored as a key with an empty value. Otherwise the
                    // key is lowercased and the value is the trimmed text after the first colon,
                    // read only when more than one character follows the colon; for example,
                    // "Name: x" gives "x".
                    var index = headerLine.IndexOf(':');
                    if (index < 0)
                    {
                        this.data[headerLine.ToLower()] = "";
                    }
                    else
                    {
                        var val = "";
                        if (headerLine.Length > index + 2)
                        {
                            val = headerLine.Substring(index + 1).Trim();
                        }
                        var key = headerLine.Substring(0, index).ToLower();
                        ParseNSave(key, val);
                    }

                }
            }
        }

        protected virtual void ParseNSave(string key, string val)
        {
            // A later field with the same key overwrites the earlier value in Data.
            switch (key.ToLower())
            {
                case "content-type":
                    type.ParseContentType(val);
                    break;
                default:
                    this.data[key.ToLower()] = val;
                    break;
            }
        }

        public string Boundary
        {
            // Returns the part's own content-type boundary first, then the boundary line that
            // opened this part, then the parent chain's boundary. Returns null when none is found.
            get
            {
                if (type.Boundary != null)
                    return type.Boundary;
                if (ParentContainerBoundary != null)
                    return ParentContainerBoundary;
                if (pParentHeader != null)
                    return pParentHeader.Boundary;
                return null;
            }
        }

        protected static void Fill(MIMEPartHeader src, ref MIMEPartHeader dest)
        {
            // Copies the parsing state into dest but not the Data fields, so dest keeps its own
            // dictionary.
            dest.type = src.type;
            dest.pParentHeader = src.pParentHeader;
            dest.ParentContainerBoundary = src.ParentContainerBoundary;
            dest.IsEndParentContainerBoundary = src.IsEndParentContainerBoundary;
        }

        private static readonly List<string> SEncodingNames;

        static MIMEPartHeader()
        {
            // Encoding names are gathered once, for GetEncoding's lookup.
            var encodings = System.Text.Encoding.GetEncodings();
            SEncodingNames = new List<string>(encodings.Length);
            foreach (var enc in encodings)
                SEncodingNames.Add(enc.Name);
        }

        protected static Encoding GetEncoding(string encodingNameInOtherCase)
        {
            // Returns the first registered name that matches ignoring case, or the system default
            // encoding when none matches.
            IEnumerable<string> matches = SEncodingNames.Where(enc => 0 == string.Compare(enc, encodingNameInOtherCase, true));
            foreach(string enc in matches)
                return System.Text.Encoding.GetEncoding(enc);
            return System.Text.Encoding.Default;
        }
    }
}
