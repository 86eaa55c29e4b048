using System;
using ALService.RemoteControl.Listeners;
using ALService.Infrastructure;
using System.Management;
using System.Text.RegularExpressions;
using EllaVanLib.Exchange;
using System.DirectoryServices.ActiveDirectory;
using System.Web.Services.Protocols;

namespace ALService.RemoteControl.Listeners.Factory
{
	class MSExchangeListenerCreator : IListenerCreator
	{
		#region IListenerCreator Members

		public bool CanCreate(RemoteControlSettings settings)
		{
			return settings.Type == Protocol.MSExchange;
		}

		public IMessageListener Create(RemoteControlSettings settings)
		{
			string server = "<unspecified>";
			string domain = "<unspecified>";
			try
			{
				// Splits at the first dot only: "mail01.corp.example.com" gives server "mail01"
				// and domain "corp.example.com". An address with no dot fails to match, so both
				// groups are empty.
				Match m = new Regex("(?<server>[^.]*)[.](?<domain>.*)").Match(settings.ServerAddress);
				server = m.Groups["server"].Value;
				domain = m.Groups["domain"].Value;
				// A bare host name leaves the domain empty, so the whole address is the server and
				// the machine's current domain is used.
				if (string.IsNullOrEmpty(domain))
				{
					server = settings.ServerAddress;
					domain = Domain.GetCurrentDomain().Name;
				}
				string org = ExchUtils.GetExchOrganizations(domain)[0];

				return new ExchangeServerListener(settings, server, domain, org);
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, 
					"ServerAddress: {0}. Parsed server: {1}. Parsed domain: {2}{3}Exception: {4}", 
					settings.ServerAddress ?? "", server, domain, Environment.NewLine, e.ToString());
				// Any failure, including an empty organization list, is logged and yields null
				// rather than throwing.
				return null;
			}
		}

		#endregion
	}
}
