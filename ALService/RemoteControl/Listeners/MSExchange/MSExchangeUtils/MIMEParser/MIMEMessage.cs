/*
 * Parses a MIME message from a stream into headers, a body container and a list of attachments,
 * and keeps the message bytes as a stream. Extract builds the message and calls LoadFromLines,
 * which reads the headers through the base classes and then walks the parts in
 * LoadFromLinesWithHeader. Nested message parts are parsed recursively by the same code and stored
 * as attachments. SetSubject updates the parsed subject and also rewrites the Subject header in
 * the stored bytes, replacing that stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEMessage : MIMEMessageHeader, IMailMessage
    {
        /// <summary>
        /// Holds the bytes returned by GetStream and measured by Size; SetSubject swaps it for a
        /// rewritten copy.
        /// </summary>
        private UnClosableStream pStream;
        /// <summary>
        /// Filled while parts are read: body-embedded attachments, standalone attachment parts and
        /// nested messages.
        /// </summary>
        private readonly List<IMailItem> pAttachments = new List<IMailItem>();
        public MIMEMessageBodyContainer Body { get; private set; }
        public string From
        {
            get
            {
                if (!Data.ContainsKey("from")) return "";

                else return Data["from"];
            }
        }

        public MIMEMessage(bool isOfflineMode)
            : base(isOfflineMode)
        {
        }

        public string AttachPath
        {
            get
            {
                return String.Empty;
            }
        }

        protected void LoadFromLines(MIMEDocumentStreamReader lines)
        {
            LoadFromLines(lines, null);
            
        }

        protected override void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader parentHd)
        {
            // The bookmark is placed before any header is read and locked after all parts are
            // consumed. The stream it then yields becomes pStream.
            var bmk = new Bookmark(lines);
            base.LoadFromLines(lines, parentHd);
            LoadFromLinesWithHeader(lines);
            // A message with no text, HTML or multipart body still gets an empty container, so
            // Text always has a Body to read.
            if (Body == null)
            {
                Body = new MIMEMessageBodyContainer();
            }


            bmk.LockBookmark();
            pStream = bmk.GetStream();
        }

        private void LoadFromLinesWithHeader(MIMEDocumentStreamReader lines)
        {
            // Starts with the message's own header, and each later pass reads the next part
            // header. A single-part message is therefore handled in one pass.
            MIMEPartHeader mph = this;
            while (!lines.EOF)
            {
                switch (mph.ContentType.Type)
                {
                    case MIMEMessageContentType.Relative:
                    case MIMEMessageContentType.Alternative:
                        List<MIMEMessageAttachment> bodyAttachments;
                        Body = MIMEMessageBodyContainer.Extract(lines, mph, out bodyAttachments);
                        foreach (var m in bodyAttachments)
                        {
                            pAttachments.Add(m);
                        }
                        // A top-level relative or alternative body consumes the rest of the
                        // message, so the walk ends here. Inside a multipart it continues with the
                        // next part.
                        if (mph == this) return;
                        break;
                    case MIMEMessageContentType.Att:
                        MIMEMessageAttachment attachment = MIMEMessageAttachment.Extract(lines, new MIMEMessageAttachmentHeader(mph));
                        pAttachments.Add(attachment);
                        if (attachment.ContentID != null && Body != null)
                        {
                            // Attachments with a Content-ID are also registered with a body read
                            // before them so inline references can resolve them.
                            Body.RegAttachment(attachment);
                        }
                        break;
                    case MIMEMessageContentType.Message:
                        MIMEMessage innerMessage = Extract(lines, mph, IsOfflineMode);
                        pAttachments.Add(innerMessage);
                        break;
                    case MIMEMessageContentType.Text:
                        Body = MIMEMessageBodyContainer.Extract(lines, mph);
                        break;
                    case MIMEMessageContentType.HTML:
                        Body = MIMEMessageBodyContainer.Extract(lines, mph);
                        break;
                    case MIMEMessageContentType.SkipingPart:
                        MIMEMessageBinaryPart.Extract(lines, mph.Boundary);
                        break;
                    case MIMEMessageContentType.EndOfPart:
                        return;
                }

                // A message without a boundary has a single part, so reading stops after it.
                if (ContentType.Boundary == null) break;
                if (lines.EOF) break;
                // Blank lines before the next delimiter are skipped, and the closing "--" +
                // boundary + "--" ends the walk. Any other line is pushed back so the next part
                // header is read from it.
                while (lines.NextLineFirstChar == '\r')
                    lines.ReadLine();
                if (lines.ReadLine() == "--" + Boundary + "--")
                    break;
                lines.GoBackToCachedString();
                mph = MIMEPartHeader.Extract(lines, this);
            }
        }

        public static MIMEMessage Extract(Stream eml, bool isOfflineMode)
        {
            return Extract(new MIMEDocumentStreamReader(eml), isOfflineMode);

        }
        public static MIMEMessage Extract(MIMEDocumentStreamReader lines, bool isOfflineMode)
        {
            var eml = new MIMEMessage(isOfflineMode);
            

            eml.LoadFromLines(lines);
            return eml;
        }

        /// <summary>
        /// Parses a message nested as a part, using the part header already read instead of reading
        /// a new one.
        /// </summary>
        private static MIMEMessage Extract(MIMEDocumentStreamReader lines, MIMEPartHeader mph, bool isOfflineMode)
        {
            var m = new MIMEMessage(isOfflineMode);
            m.LoadFromLines(lines, mph);
            return m;
        }

        public string Text
        {
            get
            {
                return Body[BodyFormatType.Text];
            }
        }

        public string Name
        {
            get
            {
                return Subject;
            }
        }

        public MailItemType MailItemType
        {
            get
            {
                return MailItemType.Message;
            }
        }

        public int Size
        {
            get
            {
                // Byte length of the stored message stream.
                return (int)GetStream().Length;
            }
        }

        public Stream GetStream()
        {
            return pStream;
        }

        /// <summary>
        /// A subject equal to the current one, ignoring case, leaves both the header and the stream
        /// untouched.
        /// </summary>
        public override void SetSubject(string newSubject)
        {
            if (String.Compare(Subject, newSubject, true) == 0) return;
            base.SetSubject(newSubject);

            var rebuilt = new UnClosableStream();
            // Lines up to the first Subject header are copied one by one with CRLF endings. The
            // new subject is written as base64-encoded UTF-8 in the form "=?utf-8?B?...?=".
            pStream.Seek(0, SeekOrigin.Begin);
            // A one-byte-per-character encoding and CRLF line ends copy every other byte of the
            // message unchanged, 8-bit and binary data included.
            var raw = System.Text.Encoding.GetEncoding(28591);
            var reader = new StreamReader(pStream, raw, false);
            var writer = new StreamWriter(rebuilt, raw) { NewLine = "\r\n" };

            while (!reader.EndOfStream)
            {
                var s = reader.ReadLine();
                if (s.StartsWith("subject:", StringComparison.InvariantCultureIgnoreCase))
                {
                    var encodedSubject = "=?utf-8?B?" + MIMEMessageBase64Part.EncodeString(newSubject, System.Text.Encoding.UTF8) + "?=";
                    writer.WriteLine("Subject: " + encodedSubject);
                    // Folded continuation lines of the old Subject header, those starting with a
                    // tab or space, are dropped; the first line that is not a continuation is kept.
                    do
                    {
                        s = reader.ReadLine();
                    } while (s != null && (s.StartsWith("\t") || s.StartsWith(" ")));
                    if (s != null) writer.WriteLine(s);
                    break;
                }
                writer.WriteLine(s);
            }
            // Copies the rest in one block with its line endings unchanged. If no Subject header
            // was found, the reader is already at its end and no Subject line is added.
            writer.Write(reader.ReadToEnd());
            writer.Close();
            reader.Close();
            pStream = rebuilt;
        }
     }
}
