/*
 * Builds WebDAV requests against an Exchange server, supplying either explicit account credentials
 * or the process's default network credentials. Mailboxes are created as ExchDavMailBox objects. A
 * mailbox URI is formed by appending a nickname to the connection string.
 */
using System;
using System.Net;
using System.IO;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;
using ALService.Infrastructure;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.DAV
{
    public class ExchDavClientAccess : BaseClientAccess
    {
        #region fields
        /// <summary>
        /// Request timeout in milliseconds, which is 30 seconds.
        /// </summary>
        private const int ConnectionTimeOut = 30000;

        private readonly string pConnectionString;

        private readonly string pCookieString;

        #endregion

        #region constructors

        public ExchDavClientAccess(IExchangeServer server, string connectionStringUri, 
            string cookieStringUri, string userDomain, string userName, 
            string userPassword) : base(server, userDomain, userName, userPassword)
        {
            pConnectionString = connectionStringUri;
            PUserDomain = userDomain;
            PUserName = userName;
            PUserPassword = userPassword;
            pCookieString = cookieStringUri;
            ADNavigator.User(PUserDomain, PUserName);
        }                

        /// <summary>
        /// Empty credentials send GetCredentials down its default-credentials branch.
        /// </summary>
        public ExchDavClientAccess(IExchangeServer server, string connectionStringUri, string cookieStringUri) : base(server, "", "", "")
        {
            pCookieString = cookieStringUri;
            pConnectionString = connectionStringUri;
        }
        #endregion

        protected override IExchangeMailbox InitMailbox(ADNavigator user)
        {
            return new ExchDavMailBox(this, user);
        }

        public CredentialCache GetCredentials(Uri uri)
        {
            CredentialCache credentials = new CredentialCache();
            // With a user name, the same explicit credential is registered for Basic, NTLM and
            // Digest on this URI. Without one, only NTLM and Digest are registered, using the
            // default network credentials, so Basic is never offered.
            if (!string.IsNullOrEmpty(PUserName))
            {
                NetworkCredential myNetworkCredentials = new NetworkCredential(PUserName, PUserPassword, PUserDomain);
                credentials.Add(uri, @"Basic", myNetworkCredentials);
                credentials.Add(uri, @"NTLM", myNetworkCredentials);
                credentials.Add(uri, @"Digest", myNetworkCredentials);
            }
            else
            {
                NetworkCredential myNetworkCredentials = CredentialCache.DefaultNetworkCredentials;
                credentials.Add(uri, @"NTLM", myNetworkCredentials.GetCredential(uri, @"NTLM"));
                credentials.Add(uri, @"Digest", myNetworkCredentials.GetCredential(uri, @"Digest"));
                return credentials;
            }
             
            return credentials;
        }

        public HttpWebRequest GetBrowserRequest(Uri myUri)
        {
            // Each request gets a browser-like user agent and accept headers, the 30-second
            // timeout, and credentials for this exact URI.
            HttpWebRequest WebReq = (HttpWebRequest)WebRequest.Create(myUri);
            WebReq.UserAgent = "Mozilla/4.0(compatible;MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; .NET CLR 2.0.50727; InfoPath.1)";
            WebReq.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            WebReq.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
            WebReq.KeepAlive = false;
            WebReq.Headers.Add(HttpRequestHeader.KeepAlive, @"300");
            WebReq.Timeout = ConnectionTimeOut;
            WebReq.Headers.Add(HttpRequestHeader.AcceptLanguage, "en-us;q=0.7,en;q=0.3");
            WebReq.Headers.Add(HttpRequestHeader.AcceptEncoding, "utf-8;q=0.7,*;q=0.7");

            WebReq.Credentials = GetCredentials(myUri);
            return WebReq;
        }

        #region public methods

        public string GetMailboxUri(string mailboxUserMailNickName)
        {
            // Plain concatenation with one slash. For example, a connection string ending
            // ".../exchange" and the nickname "alias" give ".../exchange/alias".
            return pConnectionString + @"/" + mailboxUserMailNickName;
        }

        public string CoockieStringUri()
        {
            return pCookieString;
        }

        #endregion 

    }    
}
