/*
 * Lists the messages of one mailbox folder over WebDAV. The folder is known by its href path and
 * bound to the parent mailbox, which sends every request. GetMessages builds an SQL SEARCH over
 * the folder and all its subfolders and sends it through the parent's GetResponse, with a row
 * range when paging. It then parses the multistatus XML reply into message stubs that point back
 * to this folder. ListToString joins strings with a comma and a space.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Xml;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.DAV
{
    public class ExchDavFolder : BaseExchangeMailFolder<ExchDavMailBox>
    {
        /// <summary>
        /// The path goes verbatim into the query's SCOPE clause, and its last segment gives Name.
        /// </summary>
        private readonly string pFolderPath;

        public ExchDavFolder(ExchDavMailBox parentMB, string folderPath)
        {
            // PParent is stored so that GetMessages sends its requests through this mailbox's
            // connection and credentials.
            PParent = parentMB;
            pFolderPath = folderPath;
        }

        public override string Name
        {
            get
            {
                // Takes the URL-decoded last path segment, e.g. ".../Sent%20Items" gives "Sent
                // Items".
                return HttpUtility.UrlDecode(pFolderPath.Substring(pFolderPath.LastIndexOf('/') + 1));
            }
        }

        public override List<IMailMessageStub> GetMessages(int page, int pageSize)
        {
            var stubs = new List<IMailMessageStub>();
            // DEEP TRAVERSAL also returns messages in subfolders. Only the subject is requested,
            // and folders and hidden items are excluded.
            string query =
                @"<?xml version='1.0'?><g:searchrequest xmlns:g='DAV:'><g:sql>" +
                "SELECT \"urn:schemas:httpmail:subject\" FROM SCOPE('DEEP TRAVERSAL OF \"" +
                pFolderPath + "\"')" +
                " WHERE \"DAV:isfolder\" = false And \"DAV:ishidden\" = False</g:sql></g:searchrequest>";

            // Pages are zero-based row ranges: page 2 with pageSize 50 asks for rows 100 to 149; a
            // pageSize of 0 or less fetches every message.
            var response = pageSize > 0 ?
                PParent.GetResponse(query, "SEARCH", page * pageSize, (page + 1) * pageSize - 1) :
                PParent.GetResponse(query, "SEARCH");

            var sr = new StreamReader(response.GetResponseStream());

            string result = sr.ReadToEnd();

            // The body is read fully into a string before the response is closed, so the XML is
            // parsed from memory.
            response.Close();

            var doc = new XmlDocument();
            var nmspcm = new XmlNamespaceManager(doc.NameTable);
            nmspcm.AddNamespace("a", "DAV:");
            nmspcm.AddNamespace("b", "urn:schemas:httpmail:");

            doc.LoadXml(result);

            foreach (XmlNode x in doc.SelectNodes("a:multistatus/a:response", nmspcm))
            {
                // A response entry that cannot become a stub is skipped, so one bad item does not
                // abort the listing.
                try
                {
                    // An entry without an href makes SelectSingleNode return null, so this line
                    // throws and the catch below skips the entry.
                    string href = x.SelectSingleNode("a:href", nmspcm).InnerText;
                    string subj = null;
                    XmlNode subjectNode = x.SelectSingleNode("a:propstat/a:prop/b:subject", nmspcm);
                    // A missing subject property leaves subj null.
                    if (subjectNode != null)
                        subj = subjectNode.InnerText;
                    stubs.Add(new ExchDavMailMessageStub(href, this, subj));
                }
                catch { }
            }

            return stubs;
        }

        /// <summary>
        /// For example, ["a", "b", "c"] gives "a, b, c", and an empty list gives an empty string.
        /// </summary>
        public string ListToString(List<string> data)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < data.Count; i++)
            {
                if (i != 0)
                    sb.Append(@", ");

                sb.Append(data[i]);
            }

            return sb.ToString();
        }
    }
}
