using System;
using ADNavigator = ALService.RemoteControl.Listeners.MSExchange.ADUtils.ADNavigator;
using MSExchangeUtils = ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;

namespace ALService.RemoteControl.Listeners.MSExchange{
	/// <summary>
	/// EWS server that requests Exchange 2010 SP1 schema features, reported as Exch10.
	/// </summary>
	public class ExchSoap13Server : MSExchangeUtils.BaseExchangeServer
	{
		public ExchSoap13Server(string Domain, string ExchServer, MSExchangeOrganization exchangeOrganization)
			: base(Domain, ExchServer, exchangeOrganization)
		{
		}

		public override MSExchangeUtils.ExchangeServerVersion Version
		{
			get { return MSExchangeUtils.ExchangeServerVersion.Exch10; }
		}

		/// <summary>
		/// Первая строка подключения, преобразуемая в одну из двух, из-за врожденной проблемы сертификатов
		/// </summary>
		public string ConnectionStringUri()
		{
			// Triggers the HTTPS probe and the client access lookup on first use. If no client
			// access server answered, the host part is empty.
			return string.Format("http{0}://{1}/EWS/Exchange.asmx", 
				(UseSecure ? "s" : ""),
				GetClientAccessUrl());
		}


		protected override string SecureUrlStub()
		{
			// The "{0}" placeholder is filled later by SendRequestForCheckHTTPS.
			return "http{0}://" + GetClientAccessUrl() + "/EWS/Exchange.asmx";
		}

		protected override string SecureUrlStub(string Server)
		{
			return "http{0}://" + Server.ToString() + "/EWS/Exchange.asmx";
		}

		public override  MSExchangeUtils.IExchangeClientAccessRole GetClientAccessRole(string accessorDomain, string accessorname, string accessorPassword)
		{
			return new Exchange2013ClientAccess(this, ConnectionStringUri(), accessorDomain, accessorname, accessorPassword);
		}

		public override MSExchangeUtils.IExchangeClientAccessRole GetClientAccessRole()
		{
			return new Exchange2013ClientAccess(this, ConnectionStringUri());
		}

	}
}
