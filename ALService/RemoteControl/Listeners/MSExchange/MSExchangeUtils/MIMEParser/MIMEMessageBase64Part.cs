/*
 * Holds the base64 body of one MIME part, read line by line from the document reader, and decodes
 * it to text, bytes or a stream using the header's charset. The static helpers convert single
 * strings and return the input when conversion fails.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    /// <summary>
    /// Represents base64 encoded MIME message part
    /// </summary>
    public class MIMEMessageBase64Part
    {
        string pData;
        Encoding pEnc;

        public static string DecodeString(string s)
        {
            return DecodeString(s, Encoding.Default);
        }

        public static string DecodeString(string s, Encoding enc)
        {
            try
            {
                byte[] ba = Base64Processor.DecodeToByteArray(s);
                return enc.GetString(ba);
            }
            catch
            {
                // Invalid base64 or any other failure returns the input unchanged.
                return s;
            }
        }


        public static string EncodeString(string s, Encoding enc)
        {
            try
            {
                return Convert.ToBase64String(enc.GetBytes(s));
            }
            catch
            {
                return s;
            }
        }


        public static MIMEMessageBase64Part Extract(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
        {
            MIMEMessageBase64Part res = new MIMEMessageBase64Part();
            res.LoadFromLines(lines, mph);
            return res;
        }

        protected void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
        {
            pEnc = mph.Charset;

            StringBuilder sb = new StringBuilder();
            // skip empty lines; the first line of data is pushed back, also when it is the last
            // line of the input
            bool atEnd = lines.EOF;
            // Reads until a non-empty line or end of input; the read sits in the loop condition.
            do { } while (!lines.EOF && lines.ReadLine() == "");
            if (!atEnd && lines.CachedString != "")
                lines.GoBackToCachedString();

            // Lines are joined with no separator into one base64 string, until end of input, a
            // blank line or a boundary line.
            while (!lines.EOF && lines.ReadLine() != "" &&
                !lines.CachedString.StartsWith("--" + mph.Boundary))
                sb.Append(lines.CachedString);
            // The boundary line is pushed back so the caller can read it as the start of the next
            // part.
            if (lines.CachedString.StartsWith("--" + mph.Boundary))
                lines.GoBackToCachedString();

            pData = sb.ToString();
        }

        public string Decode()
        {
            return pEnc.GetString(DecodeToByteArray());
        }

        public byte[] DecodeToByteArray()
        {
            return Base64Processor.DecodeToByteArray(pData);
        }

        public UnClosableStream DecodeToStream()
        {
            return new UnClosableStream(DecodeToByteArray());
        }
    }
}
