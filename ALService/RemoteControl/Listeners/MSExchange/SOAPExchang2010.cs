/*
 * Reads mailbox folders through the Exchange 2010 SOAP web service. ExchSoap10Server builds the
 * service URL from its client access address and secure flag, then creates
 * Exchange2010ClientAccess objects. Each of these lazily builds one SOAP binding with its
 * credentials and remembers the connecting account's SID. ExchSoap10MailBox objects send every
 * request through their parent's binding, so they share its impersonation setting, and each
 * mailbox method sets impersonation just before it sends requests. An error response message from
 * the service is turned into an ExchSoap10Exception that carries the service's response code.
 */
namespace ALService.RemoteControl.Listeners.MSExchange
{
    using global::ALService.RemoteControl.Listeners.MSExchange.ADUtils;
    using global::ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Security.Principal;

    /// <summary>
    /// Carries the service's response code along with the message text, so a caller can branch on
    /// the code.
    /// </summary>
    public class ExchSoap10Exception : Exception
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only through ErrorCode.
        /// </summary>
        private ESB2010.ResponseCodeType pErrCode;

        public ExchSoap10Exception(string message, ESB2010.ResponseCodeType errCode) : base(message)
        {
            this.pErrCode = errCode;
        }

        public ESB2010.ResponseCodeType ErrorCode
        {
            get
            {
                return this.pErrCode;
            }
        }
    }

    /// <summary>
    /// Builds Exchange 2010 URLs and client access objects from the domain, server and organization
    /// that the base class holds.
    /// </summary>
    public class ExchSoap10Server : BaseExchangeServer
    {
        public ExchSoap10Server(string Domain, string ExchServer, MSExchangeOrganization exchangeOrganization)
        : base(Domain, ExchServer, exchangeOrganization)
        {
        }

        public override ExchangeServerVersion Version
        {
            get
            {
                return ExchangeServerVersion.Exch10;
            }
        }

        public string ConnectionStringUri()
        {
            return string.Format("http{0}://{1}/EWS/Exchange.asmx", base.UseSecure ? "s" : "", base.GetClientAccessUrl());
        }

        /// <summary>
        /// The "{0}" placeholder is left for the caller to fill with "s" or an empty string.
        /// </summary>
        protected override string SecureUrlStub()
        {
            return ("http{0}://" + base.GetClientAccessUrl() + "/EWS/Exchange.asmx");
        }

        /// <summary>
        /// Same stub as the other overload, but for an explicitly given server name instead of the
        /// client access address.
        /// </summary>
        protected override string SecureUrlStub(string Server)
        {
            return ("http{0}://" + Server.ToString() + "/EWS/Exchange.asmx");
        }

        /// <summary>
        /// The URL is computed here, so the secure flag at the time of this call is fixed into the
        /// returned object.
        /// </summary>
        public override IExchangeClientAccessRole GetClientAccessRole(string accessorDomain, string accessorname, string accessorPassword)
        {
            return new Exchange2010ClientAccess(this, this.ConnectionStringUri(), accessorDomain, accessorname, accessorPassword);
        }

        public override IExchangeClientAccessRole GetClientAccessRole()
        {
            return new Exchange2010ClientAccess(this, this.ConnectionStringUri());
        }
    }

    /// <summary>
    /// Owns the SOAP binding and the connecting account's SID, which the mailboxes it creates both
    /// use.
    /// </summary>
    public class Exchange2010ClientAccess : BaseClientAccess
    {
        /// <summary>
        /// Stays null until the ESB getter or InitEsb first runs, then is shared by every mailbox
        /// made from this object.
        /// </summary>
        protected ESB2010.ExchangeServiceBinding esb;
        private string pConnectionString;
        /// <summary>
        /// The SID that SetImpersonation compares against, so requests for the connecting account's
        /// own mailbox go out without impersonation.
        /// </summary>
        private string pUserSid;

        /// <summary>
        /// Throws ADNavigatorException when the user cannot be found in the directory, so no object
        /// exists without a known SID.
        /// </summary>
        public Exchange2010ClientAccess(IExchangeServer server, string connectionStringUri, string userDomain, string userName, string userPassword) : base(server, userDomain, userName, userPassword)
        {
            this.pConnectionString = connectionStringUri;
            // The SID of the connecting account is looked up so that SetImpersonation can skip
            // impersonating that same account.
            ADNavigator navigator = ADNavigator.User(base.PUserDomain, base.PUserName);
            if (navigator == null)
            {
                throw new ADNavigatorException(string.Format("There is no user {0} in the {1}.", base.PUserName, base.PUserDomain));
            }
            this.pUserSid = navigator.SID.ToString();
        }

        /// <summary>
        /// Without explicit credentials the service runs as the process account, and that account's
        /// SID is used instead.
        /// </summary>
        public Exchange2010ClientAccess(IExchangeServer server, string connectionStringUri) : base(server, "", "", "")
        {
            this.pConnectionString = connectionStringUri;
            this.pUserSid = WindowsIdentity.GetCurrent().User.Value;
        }

        /// <summary>
        /// The mailbox keeps a reference back to this object, so all its requests use this binding
        /// and its impersonation state.
        /// </summary>
        protected override IExchangeMailbox InitMailbox(ADNavigator user)
        {
            return new ExchSoap10MailBox(this, user);
        }

        /// <summary>
        /// Each call replaces the binding and drops any impersonation set on the old one. Passing
        /// false leaves out the server version header, while the ESB getter always passes true.
        /// </summary>
        protected void InitEsb(bool needVersionHeader)
        {
            this.esb = new ESB2010.ExchangeServiceBinding();
            // An empty user name selects the process's default credentials.
            this.esb.Credentials = !string.IsNullOrEmpty(base.PUserName) ? new NetworkCredential(base.PUserName, base.PUserPassword, base.PUserDomain) : CredentialCache.DefaultCredentials;
            this.esb.Url = this.pConnectionString;
            if (needVersionHeader)
            {
                this.esb.RequestServerVersionValue = new ESB2010.RequestServerVersion();
                this.esb.RequestServerVersionValue.Version = ESB2010.ExchangeVersionType.Exchange2010;
            }
        }

        /// <summary>
        /// Impersonation is cleared for an empty SID or for the connecting account's own SID; any
        /// other SID is sent as the connecting SID on later requests.
        /// </summary>
        public void SetImpersonation(string sid)
        {
            if (string.IsNullOrEmpty(sid))
            {
                this.ESB.ExchangeImpersonation = null;
            }
            else if (this.pUserSid == sid)
            {
                this.ESB.ExchangeImpersonation = null;
            }
            else
            {
                // A new impersonation object is built on each call instead of editing the previous
                // one, so no value from the last mailbox is left behind.
                this.ESB.ExchangeImpersonation = new ESB2010.ExchangeImpersonationType();
                this.ESB.ExchangeImpersonation.ConnectingSID = new ESB2010.ConnectingSIDType();
                this.ESB.ExchangeImpersonation.ConnectingSID.ItemElementName = ESB2010.ItemChoiceType.SID;
                this.ESB.ExchangeImpersonation.ConnectingSID.Item = sid;
            }
        }

        /// <summary>
        /// The binding is created on first use with the Exchange 2010 version header and then
        /// reused, so impersonation settings carry over between calls.
        /// </summary>
        public ESB2010.ExchangeServiceBinding ESB
        {
            get
            {
                if (this.esb == null)
                {
                    this.InitEsb(true);
                }
                return this.esb;
            }
        }
    }

    /// <summary>
    /// Holds a snapshot of one directory user's DN, mail address and SID, and sends requests
    /// through its parent client access object.
    /// </summary>
    public class ExchSoap10MailBox : IExchangeMailbox
    {
        protected string PUserSID;
        private string pDistinguishedName;
        private string PMail;
        private Exchange2010ClientAccess PParent;

        /// <summary>
        /// Values are copied from the directory object here, so later directory changes are not
        /// seen. A user without a SID makes this throw.
        /// </summary>
        public ExchSoap10MailBox(Exchange2010ClientAccess ParentSRV, ADNavigator user)
        {
            this.pDistinguishedName = user.DistinguishedName;
            this.PParent = ParentSRV;
            this.PMail = user.Mail;
            this.PUserSID = user.SID.ToString();
        }

        public void SetImpersonation()
        {
            this.PParent.SetImpersonation(this.PUserSID);
        }

        public List<IExchangeMailFolder> Folders
        {
            get
            {
                int i;
                ESB2010.FindFolderResponseMessageType findResponse;
                Dictionary<string, IExchangeMailFolder> dictionary = new Dictionary<string, IExchangeMailFolder>();
                // Impersonation is set on the shared binding first so the folder requests run as
                // the mailbox owner.
                this.SetImpersonation();
                ESB2010.DistinguishedFolderIdType rootFolderId = new ESB2010.DistinguishedFolderIdType();
                rootFolderId.Id = ESB2010.DistinguishedFolderIdNameType.msgfolderroot;
                ESB2010.EmailAddressType mailbox = new ESB2010.EmailAddressType();
                mailbox.EmailAddress = this.PMail;
                rootFolderId.Mailbox = mailbox;
                ESB2010.FindFolderType request = new ESB2010.FindFolderType();
                // Deep traversal collects every folder under the message root, keyed by folder id
                // so duplicates collapse.
                request.Traversal = ESB2010.FolderQueryTraversalType.Deep;
                ESB2010.FolderResponseShapeType folderShape = new ESB2010.FolderResponseShapeType();
                folderShape.BaseShape = ESB2010.DefaultShapeNamesType.Default;
                request.FolderShape = folderShape;
                request.ParentFolderIds = new ESB2010.BaseFolderIdType[] { rootFolderId };
                // Each response message is checked in turn. The first one with Error class throws,
                // and any folders already collected are discarded.
                ESB2010.ResponseMessageType[] items = this.PParent.ESB.FindFolder(request).ResponseMessages.Items;
                i = 0;
                while (i < items.Length)
                {
                    if (items[i].ResponseClass == ESB2010.ResponseClassType.Error)
                    {
                        throw new ExchSoap10Exception(items[i].MessageText, items[i].ResponseCode);
                    }
                    // The cast assumes that every non-error response message of a FindFolder call
                    // is a FindFolderResponseMessageType.
                    findResponse = (ESB2010.FindFolderResponseMessageType) items[i];
                    foreach (ESB2010.BaseFolderType folder in findResponse.RootFolder.Folders)
                    {
                        dictionary[folder.FolderId.Id] = new ExchSoap10Folder(this, folder);
                    }
                    i++;
                }
                // Well-known non-mail folders are fetched by id so they can be removed from the
                // deep listing.
                ESB2010.BaseFolderIdType[] baseFolderIds = new ESB2010.BaseFolderIdType[] { new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.calendar, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.contacts, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.deleteditems, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.drafts, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.journal, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.junkemail, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.notes, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.outbox, Mailbox = mailbox }, new ESB2010.DistinguishedFolderIdType { Id = ESB2010.DistinguishedFolderIdNameType.tasks, Mailbox = mailbox } };
                ESB2010.GetFolderType getFolderRequest = new ESB2010.GetFolderType();
                getFolderRequest.FolderIds = baseFolderIds;
                ESB2010.FolderResponseShapeType wellKnownShape = new ESB2010.FolderResponseShapeType();
                wellKnownShape.BaseShape = ESB2010.DefaultShapeNamesType.Default;
                getFolderRequest.FolderShape = wellKnownShape;
                // This call is outside the try below, so a failure in the request itself reaches
                // the caller.
                ESB2010.ResponseMessageType[] wellKnownResponses = this.PParent.ESB.GetFolder(getFolderRequest).ResponseMessages.Items;
                // Any exception in this block, including the ExchSoap10Exception thrown for an
                // error response, is swallowed by the catch below.
                try
                {
                    for (i = 0; i < wellKnownResponses.Length; i++)
                    {
                        ESB2010.FolderInfoResponseMessageType folderResponse = (ESB2010.FolderInfoResponseMessageType) wellKnownResponses[i];
                        if (folderResponse.ResponseClass == ESB2010.ResponseClassType.Error)
                        {
                            throw new ExchSoap10Exception(folderResponse.MessageText, folderResponse.ResponseCode);
                        }
                        // Takes only the first folder, because each response answers a single
                        // requested folder id.
                        ESB2010.BaseFolderType wellKnownFolder = folderResponse.Folders[0];
                        dictionary.Remove(wellKnownFolder.FolderId.Id);
                    }
                    // Removed by key, which only matches when a folder id equals this literal
                    // text.
                    if (dictionary.ContainsKey("Sync Issues"))
                    {
                        dictionary.Remove("Sync Issues");
                    }
                    // Dictionary enumeration gives no guaranteed order, so callers should not rely
                    // on the folder order.
                    return new List<IExchangeMailFolder>(dictionary.Values);
                }
                catch
                {
                    // Returns the folders as filtered up to the failure point. Some well-known
                    // folders may therefore still be in the list.
                    return new List<IExchangeMailFolder>(dictionary.Values);
                }
            }
        }

        /// <summary>
        /// Sets impersonation first, then asks for the inbox of this mailbox's address with the
        /// default shape and wraps the result as an ExchSoap10Folder.
        /// </summary>
        public IExchangeMailFolder GetInbox()
        {
            this.SetImpersonation();
            ESB2010.DistinguishedFolderIdType inboxFolderId = new ESB2010.DistinguishedFolderIdType();
            inboxFolderId.Id = ESB2010.DistinguishedFolderIdNameType.inbox;
            ESB2010.EmailAddressType mailbox = new ESB2010.EmailAddressType();
            mailbox.EmailAddress = this.PMail;
            inboxFolderId.Mailbox = mailbox;
            ESB2010.GetFolderType request = new ESB2010.GetFolderType();
            ESB2010.FolderResponseShapeType folderShape = new ESB2010.FolderResponseShapeType();
            folderShape.BaseShape = ESB2010.DefaultShapeNamesType.Default;
            request.FolderShape = folderShape;
            request.FolderIds = new ESB2010.BaseFolderIdType[] { inboxFolderId };
            ESB2010.GetFolderResponseType response = this.PParent.ESB.GetFolder(request);
            // Only the first response message is checked, as one folder id was requested.
            ESB2010.FolderInfoResponseMessageType folderResponse = (ESB2010.FolderInfoResponseMessageType) response.ResponseMessages.Items[0];
            if (folderResponse.ResponseClass == ESB2010.ResponseClassType.Error)
            {
                throw new ExchSoap10Exception(folderResponse.MessageText, folderResponse.ResponseCode);
            }
            // An empty folder list without an error response is also treated as failure, with
            // every response message collected into the text.
            if (folderResponse.Folders.Length == 0)
            {
                string messages = "";
                foreach (ESB2010.ResponseMessageType message in response.ResponseMessages.Items)
                {
                    messages = messages + message.MessageText + "\n";
                }
                throw new ExchangeException(string.Format("Can not access inbox {0}: {1}", this.Name, messages));
            }
            ESB2010.BaseFolderType folder = folderResponse.Folders[0];
            return new ExchSoap10Folder(this, folder);
        }

        /// <summary>
        /// The mailbox's mail address from the directory, also used in the inbox error text.
        /// </summary>
        public string Name
        {
            get
            {
                return this.PMail;
            }
        }

        /// <summary>
        /// Returns the owning client access object, whose binding this mailbox uses for its
        /// requests.
        /// </summary>
        public IExchangeClientAccessRole Server
        {
            get
            {
                return this.PParent;
            }
        }

        public string DistingushedName
        {
            get
            {
                return this.pDistinguishedName;
            }
        }
    }
}
