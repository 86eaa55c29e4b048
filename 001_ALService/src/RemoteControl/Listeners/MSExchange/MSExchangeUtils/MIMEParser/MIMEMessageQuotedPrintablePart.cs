using System;
using System.Text;
using System.Security.Principal;
using System.DirectoryServices;
using System.Windows;

// be careful, work fine only with latin text encoding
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

		protected String ProcessLine(String line, Encoding enc)
		{
			StringBuilder result = new StringBuilder();

			for (int i = 0; i < line.Length; i++)
			{
				if (line[i] == '=' && i != line.Length - 1)
				{
					var b = new Byte[] { Convert.ToByte(line.Substring(i + 1, 2), 16) };
					result.Append(enc.GetChars(b)[0]);
					i += 2;
				}
				else if (line[i] != '=')
				{
					result.Append(line[i]);
				}
			}

			return result.ToString();
		}

		protected void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
		{
			pData = new StringBuilder();

			while (!lines.EOF)
			{
				lines.ReadLine();
				if (mph.Boundary != null && lines.CachedString.StartsWith("--" + mph.Boundary))
				{
					lines.GoBackToCachedString();
					return;
				}

				pData.Append(ProcessLine(lines.CachedString, mph.Charset));

				if (!lines.CachedString.EndsWith("="))
				{
					pData.AppendLine();
				}
			}
		}

		// Decodes single line, containing quoted-printable data
		public static String DecodeString(String s, Encoding enc)
		{
			var sb = new StringBuilder();
			try
			{
				for (int i = 0; i < s.Length; i++)
				{
					if (s[i] == '=' && ((i != s.Length - 1)))
					{
						Char[] c = enc.GetChars(new Byte[] { Convert.ToByte(s.Substring(i + 1, 2), 16) });
						sb.Append(c[0]);
						i += 2;
					}
					else if (s[i] == '_')
					{
						sb.Append(" ");
					}
					else if (s[i] != '=')
					{
						sb.Append(s[i]);
					}
				}
				return sb.ToString();
			}
			catch
			{
				return s;
			}
		}
	}
}
