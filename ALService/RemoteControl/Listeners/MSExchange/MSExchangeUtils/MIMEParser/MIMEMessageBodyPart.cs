/*
 * MIME body part whose raw bytes are loaded by the base class up to the part boundary and decoded
 * to text on request with the header's charset.
 */
using System;
using System.Text;
using System.Security.Principal;
using System.DirectoryServices;
using System.Windows;

// be careful, work fine only with latin text encoding
namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
	public class MIMEMessageBodyPart : MIMEMessageBinaryPart
	{
		private String pData;
		private Encoding pEncoding;

		public static MIMEMessageBodyPart Extract(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
		{
			MIMEMessageBodyPart part = new MIMEMessageBodyPart();
			part.LoadFromLines(lines, mph);
			return part;
		}

		public String Text
		{
			get
			{
				Byte[] buf = Data.GetBuffer();
				// Only the first Data.Length bytes of the buffer are decoded, using the charset
				// set in LoadFromLines, so Text needs a loaded part.
				pData = pEncoding.GetString(buf, 0, (int)Data.Length);
				return pData;
			}
		}

		protected void LoadFromLines(MIMEDocumentStreamReader lines, MIMEPartHeader mph)
		{
			LoadFromLines(lines, mph.Boundary);
			this.pEncoding = mph.Charset;
		}
	}
}
