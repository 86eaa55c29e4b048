/*
 * Talks WebDAV to one user's mailbox on an Exchange server through the parent client-access
 * object, which supplies URIs, credentials and request builders. Construction connects at once.
 * With form-based authentication it posts the login form and follows the redirect with the cookies
 * it got; otherwise it requests the mailbox URI directly. Later requests go through
 * GetResponseToUri, which attaches fresh login cookies when forms are used. Folders and GetInbox
 * send SEARCH and PROPFIND queries and build ExchDavFolder objects from the hrefs in the XML
 * replies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.DAV
{
    public class ExchDavMailBox : IExchangeMailbox
    {
        /// <summary>
        /// Cookies from the most recent login POST; each read of CachedCoockies replaces them.
        /// </summary>
        private CookieContainer pCookies;

        private readonly ExchDavClientAccess pParent;
        private readonly ADNavigator pMailBoxUser;

        public ExchDavMailBox(ExchDavClientAccess parentSRV, ADNavigator user)
        {
            pParent = parentSRV;
            pMailBoxUser = user;
            Connect();
        }

        public IExchangeClientAccessRole Server
        {
            get
            {
                return pParent;
            }
        }
        public string MailBoxUri()
        {
            return pParent.GetMailboxUri(pMailBoxUser.MailNickName);
        }


        /// <summary>
        /// Posts the login form to the parent's cookie URI with redirects turned off, so a 302
        /// comes back to the caller instead of being followed. The caller owns the returned
        /// response and must close it.
        /// </summary>
        protected HttpWebResponse GetCookies()
        {
            var uri = new Uri(pParent.CoockieStringUri());
            var cookies = new CookieContainer();

            var request = pParent.GetBrowserRequest(uri);
            request.CookieContainer = cookies;
            request.KeepAlive = true;
            request.AllowAutoRedirect = false;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            request.Headers.Add(HttpRequestHeader.Pragma, "no-cache");
            request.Headers.Add(HttpRequestHeader.CacheControl, "no-cache");

            var bytes = GetPostDataForCookies();

            request.ContentLength = bytes.Length;
            Stream requestStream = request.GetRequestStream();
            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();

            var response = (HttpWebResponse)request.GetResponse();
            string cookieHeader = cookies.GetCookieHeader(uri);
            cookies.SetCookies(new Uri(uri.Scheme + @"://" + uri.DnsSafeHost), cookieHeader);
            pCookies = cookies;
            return response;
        }
        /// <summary>
        /// Each read logs in again with a new POST, so two reads make two logins. The response is
        /// closed here and only the cookies are returned.
        /// </summary>
        public virtual CookieContainer CachedCoockies
        {
            get
            {
                var response = GetCookies();
                response.Close();
                return pCookies;
            }
        }
        /// <summary>
        /// Called from the constructor. An HTTP error status surfaces as the WebException thrown by
        /// GetResponse, so a mailbox that cannot be reached fails construction.
        /// </summary>
        protected void Connect()
        {

            HttpWebRequest request = null;
            if (((ExchDavServer)pParent.Server).UseFormBased)
            {
                var loginResponse = GetCookies();
                loginResponse.Close();
                // Only a 302 from the login sets up the follow-up request; any other status leaves
                // request null, so GetResponse below throws.
                if (loginResponse.StatusCode == HttpStatusCode.Found)
                {
                    string location = loginResponse.Headers["Location"];
                    var redirectUri = new Uri(location);
                    request = pParent.GetBrowserRequest(redirectUri);
                    // Reading CachedCoockies here performs a second login and attaches its cookies
                    // to the redirect request.
                    request.CookieContainer = CachedCoockies;
                }
            }
            else
            {
                var mailboxUri = new Uri(MailBoxUri());
                request = pParent.GetBrowserRequest(mailboxUri);
            }

            var response = (HttpWebResponse)request.GetResponse();

            response.Close();
        }

        public HttpWebResponse GetResponse(string query, string method)
        {
            return GetResponseToUri(query, method, MailBoxUri());
        }

        public HttpWebResponse GetResponseToUri(string query, string method, string uri)
        {
            return GetResponseToUri(query, method, uri, -1, -1);
        }

        /// <summary>
        /// Builds a fresh request for each call. Passing -1 for both range ends, as the shorter
        /// overloads do, sends no Range header. The caller must close the returned response.
        /// </summary>
        public HttpWebResponse GetResponseToUri(string query, string method, string uri, int rangeFrom, int rangeTo)
        {
            var mbUri = new Uri(uri);
            var hr = (HttpWebRequest)WebRequest.Create(mbUri);
            if (((ExchDavServer)pParent.Server).UseFormBased)
            {
                hr.CookieContainer = CachedCoockies;
            }
            hr.Credentials = pParent.GetCredentials(mbUri);
            hr.KeepAlive = false;

            // A rows range is added only when both bounds are valid; for example, 0 and 49 asks
            // for rows 0 through 49. A rangeTo below rangeFrom sends no range.
            if (rangeFrom >= 0 && rangeTo >= rangeFrom)
            {
                hr.AddRange("rows", rangeFrom, rangeTo);
            }
            hr.Headers.Set("Pragma", "no-cache");
            // Translate F asks for the item itself rather than a rendered page, and Depth 0 limits
            // the operation to the target resource.
            hr.Headers.Set("Translate", "F");
            hr.Headers.Set("Depth", "0");
            hr.Headers.Set("Accept-encoding", "utf-8");
            hr.ContentType = "text/xml";
            hr.Timeout = BaseExchangeServer.ConnectionTimeOut;
            hr.Method = method;

            // A null or empty query sends no body and no ContentLength. Otherwise the length is
            // the UTF-8 byte count, not the character count.
            if (!String.IsNullOrEmpty(query))
            {
                var byteArray = Encoding.UTF8.GetBytes(query);

                hr.ContentLength = byteArray.Length;

                Stream dataStream = hr.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
            }
            return (HttpWebResponse)hr.GetResponse();
        }

        public HttpWebResponse GetResponse(string query, string method, int rangeFrom, int rangeTo)
        {
            return GetResponseToUri(query, method, MailBoxUri(), rangeFrom, rangeTo);
        }

        protected string PostFieldsList()
        {
            return
                "destination=https%3A%2F%2F" + ((ExchDavServer)pParent.Server).ServerName + "%2Fexchange%2F" +
                 pMailBoxUser.MailNickName + "%2F" +
                "&username=" +
                pParent.AccessorUserDoamin + "%5C" + pParent.AccessorUserName +
                "&password=" + HttpUtility.UrlEncode(pParent.AccessorUserPassword) +
                "&SubmitCreds=Log+On&forcedownlevel=0&trusted=0";
        }

        /// <summary>
        /// The form is sent as ASCII bytes, and GetCookies sets ContentLength from this array's
        /// length.
        /// </summary>
        protected byte[] GetPostDataForCookies()
        {
            return Encoding.ASCII.GetBytes(PostFieldsList());
        }

        public List<IExchangeMailFolder> Folders
        {
            get
            {
                // Keys are folder hrefs without a trailing slash, so a href reported twice leaves
                // one entry.
                var mbFolders = new Dictionary<string, IExchangeMailFolder>();

                // The SEARCH lists every non-hidden folder in the whole hierarchy under the
                // mailbox URI.
                string query = "<?xml version=\"1.0\"?><D:searchrequest xmlns:D = \"DAV:\" " +
                                  "><D:sql>SELECT \"DAV:name\" FROM SCOPE('hierarchical traversal of \"" + MailBoxUri() + "/\"') " +
                                  "WHERE \"DAV:ishidden\" = false AND \"DAV:isfolder\" = true " +
                                  "</D:sql></D:searchrequest>";

                var response = GetResponse(query, "SEARCH");

                var sr = new StreamReader(response.GetResponseStream());

                string result = sr.ReadToEnd();

                response.Close();

                var doc = new XmlDocument();
                var nmspcm = new XmlNamespaceManager(doc.NameTable);
                nmspcm.AddNamespace("a", "DAV:");

                doc.LoadXml(result);
                foreach (XmlNode x in doc.SelectNodes("a:multistatus/a:response/a:href", nmspcm))
                {
                    string folderPath = x.InnerText;
                    if (folderPath.Length != 0 && folderPath[folderPath.Length - 1] == '/')
                    {
                        folderPath = folderPath.Remove(folderPath.Length - 1);
                    }
                    mbFolders[folderPath] = new ExchDavFolder(this, folderPath);
                }

                // The PROPFIND asks for the special folder URLs in the httpmail namespace. Their
                // values are then removed from the collected list, so those folders are left out.
                query =
                @"<?xml version='1.0' ?><a:propfind xmlns:a='DAV:' xmlns:n0='urn:schemas:httpmail:'><a:prop>" +
                "<n0:junkemail></n0:junkemail> " +
                "<n0:outbox></n0:outbox> " +
                "<n0:calendar></n0:calendar> " +
                "<n0:contacts></n0:contacts> " +
                "<n0:drafts></n0:drafts> " +
                "<n0:deleteditems></n0:deleteditems> " +
                "<n0:journal></n0:journal> " +
                "<n0:notes></n0:notes> " +
                "<n0:tasks></n0:tasks> " +
                "</a:prop></a:propfind>";

               response = GetResponse(query, "PROPFIND");

               sr = new StreamReader(response.GetResponseStream());
               result = sr.ReadToEnd();
               response.Close();

               doc = new XmlDocument();
               nmspcm = new XmlNamespaceManager(doc.NameTable);
               nmspcm.AddNamespace("a", "DAV:");
               nmspcm.AddNamespace("d", "urn:schemas:httpmail:");
               doc.LoadXml(result);

               string uri = doc.SelectSingleNode("a:multistatus/a:response/a:href", nmspcm).InnerText;
               XmlNode xn = doc.SelectSingleNode("a:multistatus/a:response/a:propstat/a:prop", nmspcm);
               foreach (XmlNode x in xn.ChildNodes)
               {
                   // Removal matches the returned URL text exactly against the stored keys, so a
                   // URL that differs, for instance by a trailing slash, stays in the list.
                   mbFolders.Remove(x.InnerText);
               }
               if (mbFolders.ContainsKey(uri + "Sync%20Issues"))
                   mbFolders.Remove(uri + "Sync%20Issues");
               if (mbFolders.ContainsKey(uri + "RSS%20Feeds"))
                   mbFolders.Remove(uri + "RSS%20Feeds");

               return new List<IExchangeMailFolder>(mbFolders.Values);
            }
        }

        /// <summary>
        /// Reads the inbox URL from the mailbox's httpmail inbox property and wraps it in an
        /// ExchDavFolder. The first child of the returned prop element holds that URL.
        /// </summary>
        public IExchangeMailFolder GetInbox()
        {
               string query =
                @"<?xml version='1.0' ?><a:propfind xmlns:a='DAV:' xmlns:n0='urn:schemas:httpmail:'><a:prop>" +
                "<n0:inbox></n0:inbox> " +
                "</a:prop></a:propfind>";

               var response = GetResponse(query, "PROPFIND");

               var sr = new StreamReader(response.GetResponseStream());
               string result = sr.ReadToEnd();
               response.Close();

               var doc = new XmlDocument();
               var nmspcm = new XmlNamespaceManager(doc.NameTable);
               nmspcm.AddNamespace("a", "DAV:");
               nmspcm.AddNamespace("d", "urn:schemas:httpmail:");
               doc.LoadXml(result);
               XmlNode xn = doc.SelectSingleNode("a:multistatus/a:response/a:propstat/a:prop", nmspcm);
               return new ExchDavFolder(this, xn.ChildNodes[0].InnerText);
            }
         
        public string Name
        {
            get
            {
                return pMailBoxUser.MailNickName;
            }
        }

        public string DistingushedName
        {
            get
            {
                return pMailBoxUser.DistinguishedName;
            }
        }
    }
}
