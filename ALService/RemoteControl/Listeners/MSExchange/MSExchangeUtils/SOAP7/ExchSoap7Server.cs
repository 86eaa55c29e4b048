namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.SOAP7
{
    /// <summary>
    /// Exchange 2007 server reached over EWS. The requests are those of the 2010 client, sent
    /// without the version header, so the server answers with its own 2007 schema.
    /// </summary>
    public class ExchSoap7Server : BaseExchangeServer
    {
        public ExchSoap7Server(string Domain, string ExchServer, MSExchangeOrganization exchangeOrganization)
            : base(Domain, ExchServer, exchangeOrganization)
        {
        }

        public override ExchangeServerVersion Version
        {
            get { return ExchangeServerVersion.Exch7; }
        }

        public string ConnectionStringUri()
        {
            return string.Format("http{0}://{1}/EWS/Exchange.asmx", (UseSecure ? "s" : ""), GetClientAccessUrl());
        }

        protected override string SecureUrlStub()
        {
            return "http{0}://" + GetClientAccessUrl() + "/EWS/Exchange.asmx";
        }

        protected override string SecureUrlStub(string Server)
        {
            return "http{0}://" + Server + "/EWS/Exchange.asmx";
        }

        public override IExchangeClientAccessRole GetClientAccessRole(string accessorDomain, string accessorname, string accessorPassword)
        {
            return new Exchange2007ClientAccess(this, ConnectionStringUri(), accessorDomain, accessorname, accessorPassword);
        }

        public override IExchangeClientAccessRole GetClientAccessRole()
        {
            return new Exchange2007ClientAccess(this, ConnectionStringUri());
        }
    }

    /// <summary>
    /// The 2010 client access with its binding made up front without the version header.
    /// </summary>
    public class Exchange2007ClientAccess : Exchange2010ClientAccess
    {
        public Exchange2007ClientAccess(IExchangeServer server, string connectionStringUri, string userDomain, string userName, string userPassword)
            : base(server, connectionStringUri, userDomain, userName, userPassword)
        {
            InitEsb(false);
        }

        public Exchange2007ClientAccess(IExchangeServer server, string connectionStringUri)
            : base(server, connectionStringUri)
        {
            InitEsb(false);
        }
    }
}
