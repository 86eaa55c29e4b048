/*
 * Base for parsers of a binary configuration held as an in-memory byte array; subclasses implement
 * Parse using the shared string and date readers.
 */
using System;
using System.IO;
using System.Text;

namespace ALService.Infrastructure.OldALEUpdater
{
	public abstract class ConfigParser
	{
		protected Byte[] bytes;
		public ConfigParser(Byte[] bytes) { this.bytes = bytes; }

        protected String ReadString(BinaryReader reader)
        {
            UInt32 length = reader.ReadUInt32();
            if (length > 8192)
                throw new Exception("Wrong alinfo.bin format");
            // The length counts UTF-16 characters, so it is doubled to get bytes; e.g. a length of
            // 5 reads 10 bytes.
            return Encoding.Unicode.GetString(reader.ReadBytes((Int32)length * sizeof(Char)));
        }

        protected DateTime ReadDate(BinaryReader reader)
        {
            return DateTime.FromOADate(reader.ReadDouble()).ToLocalTime();
        }

		internal abstract void Parse();
	}
}
