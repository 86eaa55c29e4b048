using System;
using System.IO;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
    {
    /// <summary>
    /// Unclosable memory stream.
    /// </summary>
    public class UnClosableStream : MemoryStream, IDisposable
        {
        public UnClosableStream(byte[] bytes)
            : this(bytes, 0, bytes.Length) { }

        /// <summary>
        /// The bytes are copied into a buffer of the stream's own that can grow, so GetBuffer,
        /// Write and AddHeadData work as on an empty stream; the position starts at zero.
        /// </summary>
        public UnClosableStream(byte[] bytes, int index, int count)
            : base(count) { Write(bytes, index, count); Position = 0; }

        public UnClosableStream() { }

        /// <summary>
        /// Неклоузабл.
        /// </summary>
        public override void Close() { }
        
        public void AddHeadData(byte[] data)
            {
            // GetBuffer returns the whole backing array, which can be longer than Length, so only
            // the first oldLength bytes of the copy are written back.
            byte[] oldData = (byte[])this.GetBuffer().Clone();
            int oldLength = (int)Length;
            // The new data is written from position zero and the old contents follow it, so the
            // stream grows by data.Length and ends positioned after the old contents.
            Seek(0, SeekOrigin.Begin);
            Write(data, 0, data.Length);
            Write(oldData, 0, oldLength);
            }

        /// <summary>
        /// Explicit Dispose does nothing, so a using block never releases the stream; the buffer
        /// stays readable until the finalizer runs.
        /// </summary>
        void IDisposable.Dispose() { }

        ~UnClosableStream()
            {
            // Close is overridden as a no-op, so the finalizer calls the base Close to release the
            // stream when it is collected.
            base.Close();
            }
        }
    }
