/*
 * Wraps Exchange 2010 web service calls for one mailbox folder and the messages in it. A folder
 * lists its items page by page and hands out one stub per message, and each stub holds only the
 * item id. The stub then opens, copies, marks as read or deletes its item, each with a request of
 * its own. Except in CopyTo, impersonation is set on the owning mailbox before each request, and
 * every call goes through the mailbox server's web service binding. Opening a message fetches its
 * raw MIME content and parses it into a mail message.
 */
using System.Management;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Security.Principal;
using DirectoryEntry = System.DirectoryServices.DirectoryEntry;

using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;
using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser;

namespace ALService.RemoteControl.Listeners.MSExchange
{
    /// <summary>
    /// Keeps the service's folder description, whose id and display name feed the requests and the
    /// Name property.
    /// </summary>
    public class ExchSoap10Folder : MSExchangeUtils.BaseExchangeMailFolder<ExchSoap10MailBox>
    {
        public ESB2010.BaseFolderType PFolderType;
        public ExchSoap10Folder(ExchSoap10MailBox ParentMB, ESB2010.BaseFolderType FolderType)
        {
            PParent = ParentMB;
            PFolderType = FolderType;
        }
        public override string Name { get { return PFolderType.DisplayName; } }
        /// <summary>
        /// Lists messages directly inside this folder as stubs, without descending into subfolders.
        /// Paging counts from the start of the folder: page 2 with pageSize 10 sets Offset 20 and
        /// returns at most 10 items. A pageSize of 0 or less leaves the page view off the request.
        /// </summary>
        public override List<MSExchangeUtils.IMailMessageStub> GetMessages(int page, int pageSize)
        {
            PParent.SetImpersonation();
            var result = new List<MSExchangeUtils.IMailMessageStub>();
            var findRequest = new ESB2010.FindItemType();
            findRequest.ParentFolderIds = new ESB2010.BaseFolderIdType[] { PFolderType.FolderId };
            findRequest.ItemShape = new ESB2010.ItemResponseShapeType();
            findRequest.ItemShape.BaseShape = ESB2010.DefaultShapeNamesType.Default;
            findRequest.Traversal = ESB2010.ItemQueryTraversalType.Shallow;
            // Construct paging settings
            ESB2010.IndexedPageViewType paging = new ESB2010.IndexedPageViewType();
            paging.BasePoint = ESB2010.IndexBasePointType.Beginning;
            paging.MaxEntriesReturned = pageSize;
            paging.MaxEntriesReturnedSpecified = true;
            paging.Offset = page * pageSize;
            if (pageSize > 0) findRequest.Item = paging;
            //
            var findResponse = ((Exchange2010ClientAccess) Mailbox.Server).ESB.FindItem(findRequest);
            // Only the first response message is read, matching the single folder in the request.
            // An Error class response is raised as an exception carrying the service text and
            // code.
            var findMessage = findResponse.ResponseMessages.Items[0] as ESB2010.FindItemResponseMessageType;
            if (findMessage.ResponseClass == ESB2010.ResponseClassType.Error) throw new ExchSoap10Exception(findMessage.MessageText, findMessage.ResponseCode);
            if (findMessage.RootFolder != null && ((ESB2010.ArrayOfRealItemsType)findMessage.RootFolder.Item).Items!=null)
                foreach (ESB2010.ItemType item in ((ESB2010.ArrayOfRealItemsType)findMessage.RootFolder.Item).Items)
                    try
                    {
                        // Only message items get stubs. Other item kinds are skipped, and an item
                        // whose stub cannot be built is dropped without stopping the loop.
                        if (item is ESB2010.MessageType) result.Add(new ExchSoap10MailMessageStub(this,item.ItemId));
                    }catch{}
            return result;
        }
    }
    public class ExchSoap10MailMessageStub : MSExchangeUtils.IMailMessageStub
    {
        /// <summary>
        /// The stub holds just its folder and the item id; message content is fetched only when
        /// Open is called.
        /// </summary>
        protected ExchSoap10Folder PParent;
        private ESB2010.ItemIdType messageID;

        public void CopyTo(ExchSoap10Folder fld)
        {
            // Copies the item into the given folder, addressed by that folder's id.
            var copyRequest = new ESB2010.CopyItemType();
            copyRequest.ItemIds = new ESB2010.ItemIdType[] { messageID };
            copyRequest.ToFolderId = new ESB2010.TargetFolderIdType();
            copyRequest.ToFolderId.Item = fld.PFolderType.FolderId;
            ((Exchange2010ClientAccess)PParent.Mailbox.Server).ESB.CopyItem(copyRequest);
        }

        public ExchSoap10MailMessageStub(ExchSoap10Folder ParentFLD, ESB2010.ItemIdType message)
        {
            this.messageID = message;
            this.PParent = ParentFLD;
        }
        public IMailMessage Open()
        {
            ((ExchSoap10MailBox)PParent.Mailbox).SetImpersonation();
            var emailMessageRequest = new ESB2010.GetItemType();
            emailMessageRequest.ItemIds = new ESB2010.BaseItemIdType[] { messageID };
            emailMessageRequest.ItemShape = new ESB2010.ItemResponseShapeType();
            emailMessageRequest.ItemShape.BaseShape = ESB2010.DefaultShapeNamesType.Default;
            // The body is requested as plain text. MimeContent is added as an extra property
            // because GetStream needs the full MIME source.
            emailMessageRequest.ItemShape.BodyType = ESB2010.BodyTypeResponseType.Text;
            emailMessageRequest.ItemShape.BodyTypeSpecified = true;
            // Add the AdditionalProperties to get MimeContent
            ESB2010.PathToUnindexedFieldType pathToMimeContent = new ESB2010.PathToUnindexedFieldType();
            ESB2010.PathToUnindexedFieldType pathToItemBody = new ESB2010.PathToUnindexedFieldType();
            pathToMimeContent.FieldURI = ESB2010.UnindexedFieldURIType.itemMimeContent;
            pathToItemBody.FieldURI = ESB2010.UnindexedFieldURIType.itemBody;
            emailMessageRequest.ItemShape.AdditionalProperties = new ESB2010.PathToUnindexedFieldType[] { pathToMimeContent, pathToItemBody };
            var emailMessageResponse = ((Exchange2010ClientAccess)PParent.Mailbox.Server).ESB.GetItem(emailMessageRequest);
            var emailMessage = (ESB2010.ItemInfoResponseMessageType)emailMessageResponse.ResponseMessages.Items[0];
            if (emailMessage.ResponseClass == ESB2010.ResponseClassType.Error) throw new ExchSoap10Exception(emailMessage.MessageText, emailMessage.ResponseCode);
            // The first item of the first response message is taken as the message, matching the
            // single id sent.
            var messageData = (ESB2010.MessageType)emailMessage.Items.Items[0];
            // The MIME content is turned into a read-only memory stream and parsed into the
            // returned message.
            var stream = GetStream(messageData);
            MIMEParser parser = new MIMEParser(stream);
            return parser.GetMessage(false);
        }
        public void SetAsRead()
        {
            (PParent.Mailbox as ExchSoap10MailBox).SetImpersonation();
            var pathToIsRead = new ESB2010.PathToUnindexedFieldType();
            // Builds one SetItemField update that writes IsRead as true. IsReadSpecified must be
            // set, or the serializer leaves the boolean out.
            var message = new ESB2010.MessageType() { IsRead = true, IsReadSpecified = true };
            var myItemChangeDescription = new ESB2010.SetItemFieldType();
            myItemChangeDescription.Item1 = message;
            pathToIsRead.FieldURI = ESB2010.UnindexedFieldURIType.messageIsRead;
            myItemChangeDescription.Item = pathToIsRead;
            ESB2010.ItemChangeType[] myItemChanges = new ESB2010.ItemChangeType[1];
            myItemChanges[0] = new ESB2010.ItemChangeType();
            myItemChanges[0].Updates = new ESB2010.ItemChangeDescriptionType[1];
            myItemChanges[0].Updates[0] = myItemChangeDescription;
            var removeItemField = new ESB2010.ItemChangeDescriptionType[] { new ESB2010.ItemChangeDescriptionType() };
            removeItemField[0].Item = pathToIsRead;
            // The item is addressed by both Id and ChangeKey from the stored id. Conflicts with a
            // newer server version are left to AutoResolve.
            myItemChanges[0].Item = new ESB2010.ItemIdType();
            (myItemChanges[0].Item as ESB2010.ItemIdType).Id = this.messageID.Id;
            (myItemChanges[0].Item as ESB2010.ItemIdType).ChangeKey = this.messageID.ChangeKey;
            var request = new ESB2010.UpdateItemType();
            request.ItemChanges = myItemChanges;
            request.ConflictResolution = ESB2010.ConflictResolutionType.AutoResolve;
            request.MessageDisposition = ESB2010.MessageDispositionType.SaveOnly;
            request.MessageDispositionSpecified = true;
            var response = ((Exchange2010ClientAccess)PParent.Mailbox.Server).ESB.UpdateItem(request);
            var responseMessage = response.ResponseMessages.Items[0];
            // FindItem and GetItem throw only on an Error class. This check throws on any class
            // other than Success, warnings included.
            if (responseMessage.ResponseClass != ESB2010.ResponseClassType.Success)
                throw new ExchSoap10Exception(responseMessage.MessageText, responseMessage.ResponseCode);
        }
        /// <summary>
        /// ExchangeServerListener calls this only after every message in the batch has been
        /// converted.
        /// </summary>
        public void Delete()
        {
            ((ExchSoap10MailBox)PParent.Mailbox).SetImpersonation();
            var deleteRequest = new ESB2010.DeleteItemType();
            deleteRequest.ItemIds = new ESB2010.BaseItemIdType[] { this.messageID };
            ((Exchange2010ClientAccess)PParent.Mailbox.Server).ESB.DeleteItem(deleteRequest);
        }
        private System.IO.Stream GetStream(ESB2010.MessageType messageData)
        {
            // MimeContent arrives base64 encoded, and the decoded bytes are the raw MIME message.
            var mimeBytes = Base64Processor.DecodeToByteArray(messageData.MimeContent.Value);
            return new System.IO.MemoryStream(mimeBytes, false);
        }
    }
}
