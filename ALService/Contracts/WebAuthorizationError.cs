using System.Runtime.Serialization;

namespace ALService.Contracts
{
	/// <summary>
	/// Sent to web service clients when the SID given is not authorized.
	/// </summary>
	[DataContract]
	internal class WebAuthorizationError
	{
		[DataMember]
		public string Sid { get; private set; }
 
		public WebAuthorizationError(string sid)
		{
			Sid = sid;
		}
	}
}
