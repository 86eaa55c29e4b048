extern alias service;
using System.IO;
using System.Text;
using service::ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser;
using Xunit;

namespace Security.Tests
{
    public class MimeParserTests
    {
        // One byte per character, so raw 8-bit bytes can be written into a message.
        static readonly Encoding Bytes = Encoding.GetEncoding(28591);

        static MIMEMessage Parse(string eml)
        {
            return new MIMEParser(new MemoryStream(Bytes.GetBytes(eml))).GetMessage(false);
        }

        static string Content(MIMEMessage m)
        {
            return Bytes.GetString(((MemoryStream)m.GetStream()).ToArray());
        }

        [Fact]
        public void EncodingsAreDecodedByCharset()
        {
            var qp = Parse("Subject: =?utf-8?Q?Gr=C3=BC=C3=9Fe?=\r\nContent-Type: text/plain; charset=utf-8\r\n" +
                "Content-Transfer-Encoding: quoted-printable\r\n\r\nGr=C3=\r\n=BC=C3=9Fe\r\n");
            Assert.Equal("Grüße", qp.Subject);
            Assert.Equal("Grüße", qp.Text.TrimEnd());

            var b64 = Parse("Content-Type: text/plain; charset=us-ascii\r\nContent-Transfer-Encoding: BASE64\r\n\r\naGVsbG8=\r\n");
            Assert.Equal("hello", b64.Text);
        }

        [Fact]
        public void MultipartStructureIsRead()
        {
            var m = Parse("Date: Mon, 14 Dec 2026 10:00:00 +0000 (UTC)\r\nContent-Type: multipart/mixed; boundary=\"=_b1=\"\r\n\r\n" +
                "--=_b1=\r\nContent-Type: image/png; name=\"a.png\"\r\nContent-ID: <img1>\r\nContent-Transfer-Encoding: base64\r\n\r\niVBORw==\r\n" +
                "--=_b1=\r\nContent-Type: text/plain; charset=us-ascii\r\n\r\nhello\r\n--=_b1=--\r\n");
            Assert.Equal("hello", m.Text);
        }

        [Fact]
        public void SubjectRewriteKeepsTheRestOfTheMessage()
        {
            var m = Parse("From: a@b.test\r\nSubject: old\r\n  folded\r\nX-Other: 1\r\n\r\nbody \xE9\xFF\r\n");
            m.SetSubject("new");
            Assert.Equal("From: a@b.test\r\nSubject: =?utf-8?B?bmV3?=\r\nX-Other: 1\r\n\r\nbody \xE9\xFF\r\n", Content(m));

            var last = Parse("From: a@b.test\r\nSubject: old\r\n");
            last.SetSubject("new");
            Assert.Equal("From: a@b.test\r\nSubject: =?utf-8?B?bmV3?=\r\n", Content(last));
        }

        [Fact]
        public void StyleWithTypedAttributeIsSkipped()
        {
            Assert.Equal("hi", HTMLGenerator.TextFromHTML(
                "<html><head><style type=\"text/css\">p {color:red}</style></head><body><p>hi</p></body></html>").Trim());
        }

        [Fact]
        public void HeadDataIsPrependedToStreamsBuiltFromBytes()
        {
            var whole = new UnClosableStream(new byte[] { 3, 4 });
            whole.AddHeadData(new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, whole.ToArray());

            var slice = new UnClosableStream(new byte[] { 9, 3, 4, 9 }, 1, 2);
            slice.AddHeadData(new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, slice.ToArray());
        }
    }
}
