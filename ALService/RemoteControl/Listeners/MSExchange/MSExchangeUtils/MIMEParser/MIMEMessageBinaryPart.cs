/*
 * Reads one binary MIME part. Extract creates an instance and calls LoadFromLines, which takes the
 * reader's bytes up to the line made of "--" plus the boundary and exposes them as Data.
 */
namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
	public class MIMEMessageBinaryPart
	{
		public static MIMEMessageBinaryPart Extract(MIMEDocumentStreamReader lines, string boundary)
		{
			var ret = new MIMEMessageBinaryPart();

			ret.LoadFromLines(lines, boundary);

			return ret;
		}

		public UnClosableStream Data { get; private set; }
		
		protected virtual void LoadFromLines(MIMEDocumentStreamReader lines, string boundary)
		{
			Data = lines.ReadBinaryTillLine("--" + boundary);
		}
	}
}
