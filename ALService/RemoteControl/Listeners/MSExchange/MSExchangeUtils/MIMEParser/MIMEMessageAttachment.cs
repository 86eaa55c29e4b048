/*
 * Represents one decoded MIME attachment read from a message stream. Extract builds the object
 * from the parsed attachment header, copying file name, content ID and disposition type, and then
 * LoadFromLines reads the body from the same line reader and decodes it into an in-memory stream
 * according to the header's transfer encoding. The resulting stream backs both GetStream methods
 * and the Size property.
 */
using System.IO;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEMessageAttachment : IMailAttachment, IMailItem, IStreamed
    {
        public string Name
        {
            get
            {
                return pFileName;
            }
        }

        public MemoryStream GetStream()
        {
            return pData;
        }


        public MIMEMessageContentDisposition ContentDisposition
        {
            get
            {
                return pCD;
            }
        }

        public string ContentID
        {
            get
            {
                return pCID;
            }
        }


        private readonly string pFileName;
        private readonly string pCID;
        private readonly MIMEMessageContentDisposition pCD;
        private UnClosableStream pData;

        protected MIMEMessageAttachment(MIMEMessageAttachmentHeader hd)
        {
            pFileName = hd.FileName;
            pCID = hd.ContentID;
            pCD = hd.ContentDisposition.Type;
        }

        public static MIMEMessageAttachment Extract(MIMEDocumentStreamReader lines, MIMEMessageAttachmentHeader hd)
        {
            // The constructor is protected, so outside subclasses this factory is how an
            // attachment is created; the header must be read before the body lines.
            MIMEMessageAttachment a = new MIMEMessageAttachment(hd);
            a.LoadFromLines(lines, hd);
            return a;
        }

        protected void LoadFromLines(MIMEDocumentStreamReader lines, MIMEMessageAttachmentHeader hd)
        {
            // Encodings other than these three leave pData unset.
            switch (hd.Encoding)
            {
                case ContentEncoding.Binary:
                    // Binary bodies are read up to the header's boundary without decoding.
                    var bin = MIMEMessageBinaryPart.Extract(lines, hd.Boundary);
                    pData = bin.Data;
                    break;
                case ContentEncoding.Base64:
                    var b64 = MIMEMessageBase64Part.Extract(lines, hd);
                    pData = b64.DecodeToStream();
                    break;
                case ContentEncoding.QuotedPrintable:
                    var qp = MIMEMessageQuotedPrintablePart.Extract(lines, hd);
                    pData = new UnClosableStream();
                    // The decoded text is written with StreamWriter's default UTF-8 encoding and
                    // flushed so the bytes reach pData; the writer is not disposed.
                    StreamWriter writer = new StreamWriter(pData);
                    writer.Write(qp.Data);
                    writer.Flush();
                    break;
            }
        }

        public string AttachPath
        {
            get { return string.Empty; }
        }

        public MailItemType MailItemType
        {
            get { return MailItemType.File; }
        }

        Stream IStreamed.GetStream()
        {
            return pData;
        }

        public int Size
        {
            get { return (int)pData.Length; }
        }
    }
}
