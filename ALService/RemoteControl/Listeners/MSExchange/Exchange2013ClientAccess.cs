using MSExchangeUtils = ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;
using ESB2013;
using System;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using ALService.RemoteControl.Listeners.MSExchange.ADUtils;

namespace ALService.RemoteControl.Listeners.MSExchange
{
	public class Exchange2013ClientAccess : MSExchangeUtils.BaseClientAccess
	{
		protected ExchangeServiceBinding esb;

		private string pConnectionString;
		private string pUserSid;

		public Exchange2013ClientAccess(MSExchangeUtils.IExchangeServer server, string connectionStringUri, string userDomain, string userName, string userPassword)
			: base(server, userDomain, userName, userPassword)
		{
			pConnectionString = connectionStringUri;

            // Stores the account's SID so SetImpersonation can skip impersonating the account
            // itself.
            var user = ADNavigator.User(PUserDomain, PUserName);
            if (user == null)
                throw new ADNavigatorException(string.Format("There is no user {0} in the {1}.", PUserName, PUserDomain));
            pUserSid = user.SID.ToString();
           
		}

		public Exchange2013ClientAccess(MSExchangeUtils.IExchangeServer server, string connectionStringUri)
			: base(server, "", "", "")
		{
			pConnectionString = connectionStringUri;
			// With no explicit account, the service's own identity is used for both credentials
			// and the SID comparison.
			pUserSid = WindowsIdentity.GetCurrent().User.Value;
		}

		protected override MSExchangeUtils.IExchangeMailbox InitMailbox(ADNavigator user)
		{
			return new ExchSoap13MailBox(this, user);
		}

		protected void InitEsb(bool needVersionHeader)
		{
			esb = new ExchangeServiceBinding();
			// An empty user name falls back to the service process's default credentials.
			esb.Credentials = (!string.IsNullOrEmpty(PUserName))
								  ? new NetworkCredential(PUserName, PUserPassword, PUserDomain)
								  : CredentialCache.DefaultCredentials;
			esb.Url = pConnectionString;

			if (needVersionHeader)
			{
				esb.RequestServerVersionValue = new RequestServerVersion();
				esb.RequestServerVersionValue.Version = ExchangeVersionType.Exchange2010_SP1;
			}
		}

		public void SetImpersonation(string sid)
		{
			// Null or the connecting account's own SID clears impersonation, because impersonating
			// oneself is not needed.
			if (string.IsNullOrEmpty(sid))
			{
				ESB.ExchangeImpersonation = null;
				return;
			}
			if (pUserSid == sid)
			{
				ESB.ExchangeImpersonation = null;
				return;
			}
			ESB.ExchangeImpersonation = new ExchangeImpersonationType();
			ESB.ExchangeImpersonation.ConnectingSID = new ConnectingSIDType();
			ESB.ExchangeImpersonation.ConnectingSID.ItemElementName = ItemChoiceType.SID;
			ESB.ExchangeImpersonation.ConnectingSID.Item = sid;
		}

        public ExchangeServiceBinding ESB
        {
            get
            {
                // Created lazily on first access, always with the version header.
                if (esb == null)
                {
                    InitEsb(true);
                }
                return esb;
            }
        }
    }
}
