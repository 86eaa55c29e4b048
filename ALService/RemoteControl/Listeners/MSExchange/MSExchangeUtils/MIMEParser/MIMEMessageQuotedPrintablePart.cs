using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.DirectoryServices;
using System.Windows;

// very bad way to parse files
namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
	public class MIMEMessageQuotedPrintablePart
	{
		private StringBuilder pData;

		public static MIMEMessageQuotedPrintablePart Extract(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
		{
			var part = new MIMEMessageQuotedPrintablePart();
			part.LoadFromLines(lines, mph);
			return part;
		}

		public String Data
		{
			get { return pData.ToString(); }
		}

		// The line's bytes are decoded together, and the decoder keeps an incomplete multi-byte
		// character for the next line, so a character split by a soft line break stays whole.
		protected String ProcessLine(String line, Decoder dec)
		{
			var result = new List<Byte>();

			for (int i = 0; i < line.Length; i++)
			{
				// "=XX" yields one byte, and a trailing '=' is a soft break that is dropped. For
				// example, "=C3=A9" gives bytes C3 A9.
				if (line[i] == '=' && i != line.Length - 1)
				{
					result.Add(Convert.ToByte(line.Substring(i + 1, 2), 16));
					i += 2;
				}
				else if (line[i] != '=')
				{
					// Other characters are added as their low byte.
					result.Add((Byte)line[i]);
				}
			}

			var bytes = result.ToArray();
			var chars = new Char[dec.GetCharCount(bytes, 0, bytes.Length)];
			dec.GetChars(bytes, 0, bytes.Length, chars, 0);
			return new String(chars);
		}

		protected void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
		{
			pData = new StringBuilder();
			// One decoder serves all lines, so its carried-over state joins characters across soft
			// breaks.
			var dec = mph.Charset.GetDecoder();

			while (!lines.EOF)
			{
				lines.ReadLine();
				// With no boundary, the part runs to end of input.
				if (mph.Boundary != null && lines.CachedString.StartsWith("--" + mph.Boundary))
				{
					// The boundary line is pushed back so the caller reads it next.
					lines.GoBackToCachedString();
					return;
				}

				pData.Append(ProcessLine(lines.CachedString, dec));

				// A line ending in '=' is joined to the next line without a line break.
				if (!lines.CachedString.EndsWith("="))
				{
					pData.AppendLine();
				}
			}
		}

		// Decodes single line, containing quoted-printable data
		public static String DecodeString(String s, Encoding enc)
		{
			// The bytes are decoded together, so a multi-byte character is decoded whole.
			var bytes = new List<Byte>();
			try
			{
				for (int i = 0; i < s.Length; i++)
				{
					// For example, "caf=C3=A9_x" with UTF-8 gives "café x".
					if (s[i] == '=' && ((i != s.Length - 1)))
					{
						bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
						i += 2;
					}
					else if (s[i] == '_')
					{
						bytes.Add((Byte)' ');
					}
					else if (s[i] != '=')
					{
						bytes.Add((Byte)s[i]);
					}
				}
				return enc.GetString(bytes.ToArray());
			}
			catch
			{
				// Any decoding failure returns the input unchanged.
				return s;
			}
		}
	}
}
