using System;
using ESB2013;

namespace ALService.RemoteControl.Listeners.MSExchange
{
	/// <summary>
	/// Carries the Exchange response code together with the message.
	/// </summary>
	public class ExchSoap13Exception : Exception
	{
		private ResponseCodeType pErrCode;

		public ExchSoap13Exception(string message, ResponseCodeType errCode)
			: base(message)
		{
			pErrCode = errCode;
		}
		public ResponseCodeType ErrorCode
		{
			get { return pErrCode; }
		}
	}
}
