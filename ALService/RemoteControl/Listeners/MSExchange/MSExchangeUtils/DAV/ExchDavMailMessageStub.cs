using System;
using System.IO;
using System.Net;
using ALService.Properties;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;
using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.DAV
{
    public class ExchDavMailMessageStub : IMailMessageStub
    {
        private readonly IExchangeMailFolder pParent;
        private readonly string pPath;
        private readonly string pSubject;

        public ExchDavMailMessageStub(string url, IExchangeMailFolder parent, string subject)
        {
            pParent = parent;
            pPath = url;
            pSubject = subject;
        }

        public IMailMessage Open()
        {
            // The whole message is downloaded into memory before parsing.
            MIMEParser.MIMEParser parser = new MIMEParser.MIMEParser(GetPathStream(pPath));
            MIMEMessage message = parser.GetMessage(false);
            // A non-empty subject passed to the stub replaces the parsed one.
            if (!string.IsNullOrEmpty(pSubject))
            {
                message.SetSubject(pSubject);
            }
            return message;
        }

        public void Delete()
        {
            Uri uri = new Uri(pPath);
            HttpWebRequest objRequest = (HttpWebRequest)
                                   WebRequest.Create(uri);

            // With form-based authentication, the mailbox's cached cookies carry the session;
            // credentials are set as well.
            if (((ExchDavServer)pParent.Mailbox.Server.Server).UseFormBased)
                objRequest.CookieContainer = ((ExchDavMailBox)pParent.Mailbox).CachedCoockies;
            ExchDavClientAccess ca = (ExchDavClientAccess)pParent.Mailbox.Server;
            objRequest.Credentials = ca.GetCredentials(uri);
            objRequest.Method = "DELETE";
            objRequest.KeepAlive = false;
            objRequest.Headers.Set("Pragma", "no-cache");
            objRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
            // Translate: F asks the server for the raw item instead of a rendered page.
            objRequest.Headers.Set("Translate", "F");
            objRequest.Headers.Set("Depth", "infinity");
            HttpWebResponse response = (HttpWebResponse)objRequest.GetResponse();
            response.Close();
        }

        public MemoryStream GetPathStream(string path)
        {
            Uri uri = new Uri(path);
            HttpWebRequest objRequest = (HttpWebRequest)
                                   WebRequest.Create(uri);
            ExchDavClientAccess ca = (ExchDavClientAccess)pParent.Mailbox.Server;
            objRequest.Credentials = ca.GetCredentials(uri);
            objRequest.Headers.Set("Pragma", "no-cache");
            objRequest.Accept = "*/*";
            objRequest.UserAgent =
                "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1; " +
                "EmbeddedWB 14,52 from: http://www.bsalsa.com/ EmbeddedWB 14,52; " +
                ".NET CLR 2.0.50727; .NET CLR 1.1.4322; InfoPath.2; " +
                ".NET CLR 3.0.04506.648; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)";
            objRequest.Headers.Set("Translate", "F");
            objRequest.Headers.Set("Accept-Language", "ru");
            objRequest.KeepAlive = false;
            objRequest.Method = "GET";
            // 300000 ms gives each download up to five minutes.
            objRequest.Timeout = BaseExchangeServer.ConnectionTimeOut;
            if (((ExchDavServer)((ExchDavClientAccess)pParent.Mailbox.Server).Server).UseFormBased)
                objRequest.CookieContainer = ((ExchDavMailBox)pParent.Mailbox).CachedCoockies;

            HttpWebResponse response = (HttpWebResponse)objRequest.GetResponse();

            Stream stream = response.GetResponseStream();
            byte[] buff = new byte[4096];
            int count;
            MemoryStream memStream = new MemoryStream();
            // Copies in 4096-byte blocks; the returned stream is left positioned at its end.
            while ((count = stream.Read(buff, 0, 4096)) > 0)
            {
                memStream.Write(buff, 0, count);
            }
            stream.Close();
            response.Close();

            return memStream;

        }

        public void SetAsRead()
        {
            // PROPPATCH sets urn:schemas:httpmail:read to 1, which marks the item as read.
            string body =
                "<?xml version=\"1.0\"?>" +
                "<a:propertyupdate xmlns:a=\"DAV:\" xmlns:b=\"urn:schemas:httpmail:\">" +
                "<a:set>" +
                "<a:prop>" +
                "<b:read>1</b:read>" +
                "</a:prop>" +
                "</a:set>" +
                "</a:propertyupdate>";
            using (HttpWebResponse response = ((ExchDavMailBox)pParent.Mailbox).GetResponseToUri(body, "PROPPATCH", pPath))
            {
                StreamReader sr = new StreamReader(response.GetResponseStream());
                // The response body is read in full and discarded.
                sr.ReadToEnd();
                response.Close();
            }
        }
    }
}
