/*
 * Reads a seekable MIME message stream byte by byte for a parser: text lines, binary parts up to a
 * boundary line, and copies of byte ranges. Each byte becomes one char, so string lengths equal
 * byte counts. The last result is cached, a line in CachedString or a binary part in CachedData,
 * and each read clears the other cache. GoBackToCachedString uses the cached line to rewind the
 * stream.
 */
using System.IO;
using System.Text;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEDocumentStreamReader
    {
        private readonly Stream pEml;
        private UnClosableStream pStream;

        /// <summary>
        /// Copies b.Length bytes starting at offset b.Start, in chunks of up to 4096; a length of
        /// 10000 gives chunks of 4096, 4096 and 1808. The source stream is left just past the
        /// copied range.
        /// </summary>
        public UnClosableStream GetSubStream(Bookmark b)
        {
            UnClosableStream result = new UnClosableStream();
            byte[] buffer = new byte[4096];
            long currentOffset = 0;

            pEml.Seek(b.Start, SeekOrigin.Begin);
            while (currentOffset < b.Length)
            {
                long lastTransfer = (currentOffset + 4096) <= b.Length ? 4096 : (b.Length - currentOffset);
                pEml.Read(buffer, 0, (int)lastTransfer);
                result.Write(buffer, 0, (int)lastTransfer);
                currentOffset += lastTransfer;
            }

            return result;
        }
        public long Position => pEml.Position;

        public void GoBackToCachedString()
        {
            if (CachedString == null)
                return;

            // Steps back over the line plus its two-byte CR LF ending; for "abc" that is 5 bytes,
            // back to the line's first byte.
            pEml.Seek(-CachedString.Length - 2, SeekOrigin.Current);
            CachedString = null;
        }

        /// <summary>
        /// Peeks at one byte: it reads the byte, then moves the position back by one.
        /// </summary>
        public char NextLineFirstChar
        {
            get
            {
                char result = (char)pEml.ReadByte();
                pEml.Position -= 1;
                return result;
            }
        }

        /// <summary>
        /// Reads up to a CR and skips the byte after it, which is taken to be the LF; the returned
        /// text excludes both. At end of stream, the bytes read so far are returned.
        /// </summary>
        public string ReadLine()
        {
            StringBuilder sb = new StringBuilder();
            var read = pEml.ReadByte();
            while (read >= 0)
            {
                if (read == 0x0D)
                {
                    pEml.ReadByte();
                    break;
                }
                sb.Append((char)read);
                read = pEml.ReadByte();
            }

            CachedString = sb.ToString();
            pStream = null;

            return CachedString;
        }

        /// <summary>
        /// Copies bytes until it finds a CR LF followed by line. It then leaves the stream at the
        /// start of line, with the CR LF before it consumed but not copied.
        /// </summary>
        public UnClosableStream ReadBinaryTillLine(string line)
        {
            UnClosableStream memStream = new UnClosableStream();

            int read = pEml.ReadByte();
            while (read >= 0)
            {
                if (read == 0x0D)
                {
                    read = pEml.ReadByte();

                    if (read == 0x0A)
                    {
                        int LineIdx = 0;
                        read = pEml.ReadByte();
                        // On a mismatch, the bytes matched so far are written back below, and the
                        // mismatched byte stays in read for the next pass so it is not skipped.
                        // With line "--b" and data "\r\n--c", CR, LF, '-' and '-' are written and
                        // 'c' is handled next.
                        while ((char)read == line[LineIdx])
                        {
                            LineIdx++;

                            if (LineIdx == line.Length)
                                break;

                            read = pEml.ReadByte();
                        }

                        if (LineIdx == line.Length)
                        {
                            pEml.Seek(-line.Length, SeekOrigin.Current);
                            break;
                        }
                        else
                        {
                            memStream.WriteByte(0x0D);
                            memStream.WriteByte(0x0A);
                            for (int BufferIndex = 0; BufferIndex < LineIdx; BufferIndex++)
                                memStream.WriteByte((byte)line[BufferIndex]);
                        }
                    }
                    else
                    {
                        // A CR that is not followed by LF is copied, and the byte after it is
                        // handled on the next pass.
                        memStream.WriteByte(0x0D);
                    }
                }
                else
                {
                    memStream.WriteByte((byte)read);
                    read = pEml.ReadByte();
                }
            }

            CachedString = null;
            pStream = memStream;

            return pStream;
        }

        public MIMEDocumentStreamReader(Stream eml)
        {
            pEml = eml;
            // The constructor rewinds the stream, so the stream must support seeking and reading
            // starts at offset 0.
            pEml.Seek(0, SeekOrigin.Begin);
        }

        public MemoryStream CachedData => pStream;
        public string CachedString { get; private set; }
        public bool EOF => pEml.Position == pEml.Length;
        public Stream GetStream()
        {
            return pEml;
        }
    }
}
