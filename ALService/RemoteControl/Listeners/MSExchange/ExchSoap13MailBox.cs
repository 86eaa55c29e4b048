using System.Collections.Generic;
using System.IO;
using ESB2013;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;
using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;
using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser;

namespace ALService.RemoteControl.Listeners.MSExchange
{
	/// <summary>
	/// Mailbox reached through Exchange2013ClientAccess; every request impersonates the mailbox owner.
	/// </summary>
	public class ExchSoap13MailBox : IExchangeMailbox
	{
		protected string PUserSID;
		private string pDistinguishedName;
		private string pMail;
		private Exchange2013ClientAccess pParent;

		public ExchSoap13MailBox(Exchange2013ClientAccess parentSRV, ADNavigator user)
		{
			pDistinguishedName = user.DistinguishedName;
			pParent = parentSRV;
			pMail = user.Mail;
			PUserSID = user.SID.ToString();
		}

		public void SetImpersonation()
		{
			pParent.SetImpersonation(PUserSID);
		}

		private DistinguishedFolderIdType FolderId(DistinguishedFolderIdNameType id)
		{
			return new DistinguishedFolderIdType { Id = id, Mailbox = new EmailAddressType { EmailAddress = pMail } };
		}

		/// <summary>
		/// Every folder under the message root, without the well-known folders that hold no mail.
		/// </summary>
		public List<IExchangeMailFolder> Folders
		{
			get
			{
				var folders = new Dictionary<string, IExchangeMailFolder>();
				SetImpersonation();
				var request = new FindFolderType();
				request.Traversal = FolderQueryTraversalType.Deep;
				request.FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default };
				request.ParentFolderIds = new BaseFolderIdType[] { FolderId(DistinguishedFolderIdNameType.msgfolderroot) };
				foreach (ResponseMessageType rm in pParent.ESB.FindFolder(request).ResponseMessages.Items)
				{
					if (rm.ResponseClass == ResponseClassType.Error)
						throw new ExchSoap13Exception(rm.MessageText, rm.ResponseCode);
					foreach (BaseFolderType folder in ((FindFolderResponseMessageType)rm).RootFolder.Folders)
						folders[folder.FolderId.Id] = new ExchSoap13Folder(this, folder);
				}

				var getFolder = new GetFolderType();
				getFolder.FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default };
				getFolder.FolderIds = new BaseFolderIdType[]
					{
						FolderId(DistinguishedFolderIdNameType.calendar), FolderId(DistinguishedFolderIdNameType.contacts),
						FolderId(DistinguishedFolderIdNameType.deleteditems), FolderId(DistinguishedFolderIdNameType.drafts),
						FolderId(DistinguishedFolderIdNameType.journal), FolderId(DistinguishedFolderIdNameType.junkemail),
						FolderId(DistinguishedFolderIdNameType.notes), FolderId(DistinguishedFolderIdNameType.outbox),
						FolderId(DistinguishedFolderIdNameType.tasks)
					};
				// A well-known folder the mailbox lacks answers with an error and is skipped.
				foreach (ResponseMessageType rm in pParent.ESB.GetFolder(getFolder).ResponseMessages.Items)
				{
					var info = rm as FolderInfoResponseMessageType;
					if (rm.ResponseClass != ResponseClassType.Error && info != null && info.Folders != null && info.Folders.Length > 0)
						folders.Remove(info.Folders[0].FolderId.Id);
				}
				return new List<IExchangeMailFolder>(folders.Values);
			}
		}

		public IExchangeMailFolder GetInbox()
		{
			SetImpersonation();
			var request = new GetFolderType();
			request.FolderShape = new FolderResponseShapeType { BaseShape = DefaultShapeNamesType.Default };
			request.FolderIds = new BaseFolderIdType[] { FolderId(DistinguishedFolderIdNameType.inbox) };
			var rm = (FolderInfoResponseMessageType)pParent.ESB.GetFolder(request).ResponseMessages.Items[0];
			if (rm.ResponseClass == ResponseClassType.Error)
				throw new ExchSoap13Exception(rm.MessageText, rm.ResponseCode);
			if (rm.Folders == null || rm.Folders.Length == 0)
				throw new ExchangeException(string.Format("Can not access inbox {0}: {1}", Name, rm.MessageText));
			return new ExchSoap13Folder(this, rm.Folders[0]);
		}

		public string Name
		{
			get { return pMail; }
		}

		public IExchangeClientAccessRole Server
		{
			get { return pParent; }
		}

		public string DistingushedName
		{
			get { return pDistinguishedName; }
		}
	}

	public class ExchSoap13Folder : BaseExchangeMailFolder<ExchSoap13MailBox>
	{
		public BaseFolderType PFolderType;

		public ExchSoap13Folder(ExchSoap13MailBox parentMB, BaseFolderType folderType)
		{
			PParent = parentMB;
			PFolderType = folderType;
		}

		public override string Name
		{
			get { return PFolderType.DisplayName; }
		}

		public override List<IMailMessageStub> GetMessages(int page, int pageSize)
		{
			PParent.SetImpersonation();
			var result = new List<IMailMessageStub>();
			var request = new FindItemType();
			request.ParentFolderIds = new BaseFolderIdType[] { PFolderType.FolderId };
			request.ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.Default };
			request.Traversal = ItemQueryTraversalType.Shallow;
			// A page size of 0 or less reads the whole folder at once.
			if (pageSize > 0)
				request.Item = new IndexedPageViewType
					{
						BasePoint = IndexBasePointType.Beginning,
						MaxEntriesReturned = pageSize,
						MaxEntriesReturnedSpecified = true,
						Offset = page * pageSize
					};
			var rm = (FindItemResponseMessageType)((Exchange2013ClientAccess)Mailbox.Server).ESB.FindItem(request).ResponseMessages.Items[0];
			if (rm.ResponseClass == ResponseClassType.Error)
				throw new ExchSoap13Exception(rm.MessageText, rm.ResponseCode);
			var items = rm.RootFolder == null ? null : rm.RootFolder.Item as ArrayOfRealItemsType;
			if (items != null && items.Items != null)
				foreach (ItemType item in items.Items)
					if (item is MessageType)
						result.Add(new ExchSoap13MailMessageStub(this, item.ItemId));
			return result;
		}
	}

	public class ExchSoap13MailMessageStub : IMailMessageStub
	{
		protected ExchSoap13Folder PParent;
		private ItemIdType messageID;

		public ExchSoap13MailMessageStub(ExchSoap13Folder parentFLD, ItemIdType message)
		{
			messageID = message;
			PParent = parentFLD;
		}

		private ExchangeServiceBinding ESB
		{
			get { return ((Exchange2013ClientAccess)PParent.Mailbox.Server).ESB; }
		}

		/// <summary>
		/// Reads the message's MIME content and parses it.
		/// </summary>
		public IMailMessage Open()
		{
			((ExchSoap13MailBox)PParent.Mailbox).SetImpersonation();
			var request = new GetItemType();
			request.ItemIds = new BaseItemIdType[] { messageID };
			request.ItemShape = new ItemResponseShapeType { BaseShape = DefaultShapeNamesType.Default, BodyType = BodyTypeResponseType.Text, BodyTypeSpecified = true };
			request.ItemShape.AdditionalProperties = new BasePathToElementType[]
				{
					new PathToUnindexedFieldType { FieldURI = UnindexedFieldURIType.itemMimeContent },
					new PathToUnindexedFieldType { FieldURI = UnindexedFieldURIType.itemBody }
				};
			var rm = (ItemInfoResponseMessageType)ESB.GetItem(request).ResponseMessages.Items[0];
			if (rm.ResponseClass == ResponseClassType.Error)
				throw new ExchSoap13Exception(rm.MessageText, rm.ResponseCode);
			var message = (MessageType)rm.Items.Items[0];
			var stream = new MemoryStream(Base64Processor.DecodeToByteArray(message.MimeContent.Value), false);
			return new MIMEParser(stream).GetMessage(false);
		}

		public void SetAsRead()
		{
			((ExchSoap13MailBox)PParent.Mailbox).SetImpersonation();
			var change = new ItemChangeType();
			change.Item = new ItemIdType { Id = messageID.Id, ChangeKey = messageID.ChangeKey };
			change.Updates = new ItemChangeDescriptionType[]
				{
					new SetItemFieldType
						{
							Item = new PathToUnindexedFieldType { FieldURI = UnindexedFieldURIType.messageIsRead },
							Item1 = new MessageType { IsRead = true, IsReadSpecified = true }
						}
				};
			var request = new UpdateItemType();
			request.ItemChanges = new ItemChangeType[] { change };
			request.ConflictResolution = ConflictResolutionType.AutoResolve;
			request.MessageDisposition = MessageDispositionType.SaveOnly;
			request.MessageDispositionSpecified = true;
			var rm = ESB.UpdateItem(request).ResponseMessages.Items[0];
			if (rm.ResponseClass != ResponseClassType.Success)
				throw new ExchSoap13Exception(rm.MessageText, rm.ResponseCode);
		}

		public void Delete()
		{
			((ExchSoap13MailBox)PParent.Mailbox).SetImpersonation();
			var request = new DeleteItemType();
			request.ItemIds = new BaseItemIdType[] { messageID };
			ESB.DeleteItem(request);
		}
	}
}
