using System;
using System.Net;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.DAV
{
    /// <summary>
    /// Exchange 2000/2003 server reached over WebDAV at /exchange; with forms-based authentication
    /// the mailbox logs in through /exchweb/bin/auth/owaauth.dll first.
    /// </summary>
    public class ExchDavServer : BaseExchangeServer
    {
        private bool? pUseFormBased;

        public ExchDavServer(string Domain, string ExchServer, MSExchangeOrganization exchangeOrganization)
            : base(Domain, ExchServer, exchangeOrganization)
        {
        }

        public override ExchangeServerVersion Version
        {
            get { return ExchangeServerVersion.Exch3; }
        }

        /// <summary>
        /// Probed once: forms-based authentication answers an anonymous request for /exchange with
        /// a redirect to the logon page instead of a 401.
        /// </summary>
        public bool UseFormBased
        {
            get
            {
                if (pUseFormBased == null)
                {
                    var req = GetBrowserRequestWithNoCreds(new Uri(ConnectionStringUri()), 30000);
                    req.AllowAutoRedirect = false;
                    try
                    {
                        using (var resp = (HttpWebResponse)req.GetResponse())
                        {
                            pUseFormBased = resp.StatusCode == HttpStatusCode.Found &&
                                            (resp.Headers["Location"] ?? "").IndexOf("/exchweb/bin/auth/", StringComparison.OrdinalIgnoreCase) >= 0;
                        }
                    }
                    catch (WebException)
                    {
                        pUseFormBased = false;
                    }
                }
                return pUseFormBased.Value;
            }
        }

        public string ConnectionStringUri()
        {
            return string.Format("http{0}://{1}/exchange", (UseSecure ? "s" : ""), GetClientAccessUrl());
        }

        public string CookieStringUri()
        {
            return string.Format("http{0}://{1}/exchweb/bin/auth/owaauth.dll", (UseSecure ? "s" : ""), GetClientAccessUrl());
        }

        protected override string SecureUrlStub()
        {
            return "http{0}://" + GetClientAccessUrl() + "/exchange";
        }

        protected override string SecureUrlStub(string Server)
        {
            return "http{0}://" + Server + "/exchange";
        }

        public override IExchangeClientAccessRole GetClientAccessRole(string accessorDomain, string accessorname, string accessorPassword)
        {
            return new ExchDavClientAccess(this, ConnectionStringUri(), CookieStringUri(), accessorDomain, accessorname, accessorPassword);
        }

        public override IExchangeClientAccessRole GetClientAccessRole()
        {
            return new ExchDavClientAccess(this, ConnectionStringUri(), CookieStringUri());
        }
    }
}
