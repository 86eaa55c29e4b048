/*
 * Holds the attachments of an HTML message keyed by content ID. The dictionary is created on first
 * use, and adding a content ID that is already present replaces its attachment.
 */
using System.Collections.Generic;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEMessageHTMLContainer
    {
        private Dictionary<string, MIMEMessageAttachment> pAttachs;
        protected Dictionary<string, MIMEMessageAttachment> AttachmentsList => pAttachs ?? (pAttachs = new Dictionary<string, MIMEMessageAttachment>());

        public void AddAttachment(string cid, MIMEMessageAttachment att)
        {
            AttachmentsList[cid] = att;
        }
    }
}
