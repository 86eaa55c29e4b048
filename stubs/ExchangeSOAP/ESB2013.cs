// Stands in for the generated Exchange Web Services 2013 client proxy (namespace ESB2013), written
// from the public EWS schema (types.xsd / messages.xsd). It holds only the operations and types the
// service calls; the binding talks SOAP to a real Exchange server at Url.
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ESB2013
{
    [WebServiceBinding(Name = "ExchangeServiceBinding", Namespace = Ns.M)]
    [XmlInclude(typeof(BaseFolderType))]
    [XmlInclude(typeof(BaseItemIdType))]
    [XmlInclude(typeof(BaseFolderIdType))]
    [XmlInclude(typeof(BasePathToElementType))]
    [XmlInclude(typeof(BasePagingType))]
    [XmlInclude(typeof(ChangeDescriptionType))]
    [XmlInclude(typeof(BaseRequestType))]
    [XmlInclude(typeof(BaseResponseMessageType))]
    public class ExchangeServiceBinding : SoapHttpClientProtocol
    {
        public ExchangeImpersonationType ExchangeImpersonation;
        public RequestServerVersion RequestServerVersionValue;

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/FindFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindFolderResponse", Namespace = Ns.M)]
        public FindFolderResponseType FindFolder([XmlElement("FindFolder", Namespace = Ns.M)] FindFolderType FindFolder1)
        {
            return (FindFolderResponseType)Invoke("FindFolder", new object[] { FindFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/GetFolder", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetFolderResponse", Namespace = Ns.M)]
        public GetFolderResponseType GetFolder([XmlElement("GetFolder", Namespace = Ns.M)] GetFolderType GetFolder1)
        {
            return (GetFolderResponseType)Invoke("GetFolder", new object[] { GetFolder1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/FindItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("FindItemResponse", Namespace = Ns.M)]
        public FindItemResponseType FindItem([XmlElement("FindItem", Namespace = Ns.M)] FindItemType FindItem1)
        {
            return (FindItemResponseType)Invoke("FindItem", new object[] { FindItem1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/GetItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("GetItemResponse", Namespace = Ns.M)]
        public GetItemResponseType GetItem([XmlElement("GetItem", Namespace = Ns.M)] GetItemType GetItem1)
        {
            return (GetItemResponseType)Invoke("GetItem", new object[] { GetItem1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/UpdateItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("UpdateItemResponse", Namespace = Ns.M)]
        public UpdateItemResponseType UpdateItem([XmlElement("UpdateItem", Namespace = Ns.M)] UpdateItemType UpdateItem1)
        {
            return (UpdateItemResponseType)Invoke("UpdateItem", new object[] { UpdateItem1 })[0];
        }

        [SoapHeader("ExchangeImpersonation")]
        [SoapHeader("RequestServerVersionValue")]
        [SoapDocumentMethod(Ns.M + "/DeleteItem", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("DeleteItemResponse", Namespace = Ns.M)]
        public DeleteItemResponseType DeleteItem([XmlElement("DeleteItem", Namespace = Ns.M)] DeleteItemType DeleteItem1)
        {
            return (DeleteItemResponseType)Invoke("DeleteItem", new object[] { DeleteItem1 })[0];
        }
    }

    internal static class Ns
    {
        public const string T = "http://schemas.microsoft.com/exchange/services/2006/types";
        public const string M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    }

    // ---- SOAP headers ----

    [XmlType(Namespace = Ns.T)]
    [XmlRoot(Namespace = Ns.T, IsNullable = false)]
    public class RequestServerVersion : SoapHeader
    {
        [XmlAttribute]
        public ExchangeVersionType Version;
    }

    [XmlType(Namespace = Ns.T)]
    public enum ExchangeVersionType
    {
        Exchange2007,
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
    }

    [XmlType(Namespace = Ns.T)]
    [XmlRoot("ExchangeImpersonation", Namespace = Ns.T, IsNullable = false)]
    public class ExchangeImpersonationType : SoapHeader
    {
        public ConnectingSIDType ConnectingSID;
    }

    [XmlType(Namespace = Ns.T)]
    public class ConnectingSIDType
    {
        [XmlElement("PrincipalName", typeof(string))]
        [XmlElement("PrimarySmtpAddress", typeof(string))]
        [XmlElement("SID", typeof(string))]
        [XmlElement("SmtpAddress", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;

        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    [XmlType(Namespace = Ns.T, IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        PrincipalName,
        PrimarySmtpAddress,
        SID,
        SmtpAddress,
    }

    // ---- ids, paths, shapes, views ----

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(FolderIdType))]
    [XmlInclude(typeof(DistinguishedFolderIdType))]
    public abstract class BaseFolderIdType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class FolderIdType : BaseFolderIdType
    {
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string ChangeKey;
    }

    [XmlType(Namespace = Ns.T)]
    public class DistinguishedFolderIdType : BaseFolderIdType
    {
        public EmailAddressType Mailbox;
        [XmlAttribute]
        public string ChangeKey;
        [XmlAttribute]
        public DistinguishedFolderIdNameType Id;
    }

    [XmlType(Namespace = Ns.T)]
    public enum DistinguishedFolderIdNameType
    {
        calendar,
        contacts,
        deleteditems,
        drafts,
        inbox,
        journal,
        notes,
        outbox,
        sentitems,
        tasks,
        msgfolderroot,
        publicfoldersroot,
        root,
        junkemail,
        searchfolders,
        voicemail,
    }

    [XmlType(Namespace = Ns.T)]
    public class EmailAddressType
    {
        public string Name;
        public string EmailAddress;
        public string RoutingType;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(ItemIdType))]
    public abstract class BaseItemIdType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class ItemIdType : BaseItemIdType
    {
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public string ChangeKey;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(PathToUnindexedFieldType))]
    public abstract class BasePathToElementType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class PathToUnindexedFieldType : BasePathToElementType
    {
        [XmlAttribute]
        public UnindexedFieldURIType FieldURI;
    }

    [XmlType(Namespace = Ns.T)]
    public enum UnindexedFieldURIType
    {
        [XmlEnum("item:MimeContent")]
        itemMimeContent,
        [XmlEnum("item:Body")]
        itemBody,
        [XmlEnum("message:IsRead")]
        messageIsRead,
    }

    [XmlType(Namespace = Ns.T)]
    public enum DefaultShapeNamesType
    {
        IdOnly,
        Default,
        AllProperties,
    }

    [XmlType(Namespace = Ns.T)]
    public enum BodyTypeResponseType
    {
        Best,
        HTML,
        Text,
    }

    [XmlType(Namespace = Ns.T)]
    public class FolderResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
    }

    [XmlType(Namespace = Ns.T)]
    public class ItemResponseShapeType
    {
        public DefaultShapeNamesType BaseShape;
        public BodyTypeResponseType BodyType;
        [XmlIgnore]
        public bool BodyTypeSpecified;
        [XmlArrayItem("FieldURI", typeof(PathToUnindexedFieldType), IsNullable = false)]
        public BasePathToElementType[] AdditionalProperties;
    }

    [XmlType(Namespace = Ns.T)]
    public enum FolderQueryTraversalType
    {
        Shallow,
        Deep,
        SoftDeleted,
    }

    [XmlType(Namespace = Ns.T)]
    public enum ItemQueryTraversalType
    {
        Shallow,
        SoftDeleted,
        Associated,
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(IndexedPageViewType))]
    public abstract class BasePagingType
    {
        [XmlAttribute]
        public int MaxEntriesReturned;
        [XmlIgnore]
        public bool MaxEntriesReturnedSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    public class IndexedPageViewType : BasePagingType
    {
        [XmlAttribute]
        public int Offset;
        [XmlAttribute]
        public IndexBasePointType BasePoint;
    }

    [XmlType(Namespace = Ns.T)]
    public enum IndexBasePointType
    {
        Beginning,
        End,
    }

    // ---- folders and items ----

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(FolderType))]
    [XmlInclude(typeof(CalendarFolderType))]
    [XmlInclude(typeof(ContactsFolderType))]
    [XmlInclude(typeof(SearchFolderType))]
    [XmlInclude(typeof(TasksFolderType))]
    public abstract class BaseFolderType
    {
        public FolderIdType FolderId;
        public FolderIdType ParentFolderId;
        public string FolderClass;
        public string DisplayName;
        public int TotalCount;
        [XmlIgnore]
        public bool TotalCountSpecified;
        public int ChildFolderCount;
        [XmlIgnore]
        public bool ChildFolderCountSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(SearchFolderType))]
    [XmlInclude(typeof(TasksFolderType))]
    public class FolderType : BaseFolderType
    {
        public int UnreadCount;
        [XmlIgnore]
        public bool UnreadCountSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    public class CalendarFolderType : BaseFolderType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class ContactsFolderType : BaseFolderType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class SearchFolderType : FolderType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class TasksFolderType : FolderType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class MimeContentType
    {
        [XmlAttribute]
        public string CharacterSet;
        [XmlText]
        public string Value;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(MessageType))]
    public class ItemType
    {
        public MimeContentType MimeContent;
        public ItemIdType ItemId;
        public FolderIdType ParentFolderId;
        public string ItemClass;
        public string Subject;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(MeetingMessageType))]
    public class MessageType : ItemType
    {
        public bool IsRead;
        [XmlIgnore]
        public bool IsReadSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(MeetingRequestMessageType))]
    [XmlInclude(typeof(MeetingResponseMessageType))]
    [XmlInclude(typeof(MeetingCancellationMessageType))]
    public class MeetingMessageType : MessageType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class MeetingRequestMessageType : MeetingMessageType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class MeetingResponseMessageType : MeetingMessageType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class MeetingCancellationMessageType : MeetingMessageType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class ArrayOfRealItemsType
    {
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        [XmlElement("MeetingMessage", typeof(MeetingMessageType))]
        [XmlElement("MeetingRequest", typeof(MeetingRequestMessageType))]
        [XmlElement("MeetingResponse", typeof(MeetingResponseMessageType))]
        [XmlElement("MeetingCancellation", typeof(MeetingCancellationMessageType))]
        public ItemType[] Items;
    }

    [XmlType(Namespace = Ns.T)]
    public class FindFolderParentType
    {
        [XmlArrayItem("Folder", typeof(FolderType), IsNullable = false)]
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), IsNullable = false)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), IsNullable = false)]
        [XmlArrayItem("SearchFolder", typeof(SearchFolderType), IsNullable = false)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), IsNullable = false)]
        public BaseFolderType[] Folders;
        [XmlAttribute]
        public int IndexedPagingOffset;
        [XmlIgnore]
        public bool IndexedPagingOffsetSpecified;
        [XmlAttribute]
        public int TotalItemsInView;
        [XmlIgnore]
        public bool TotalItemsInViewSpecified;
        [XmlAttribute]
        public bool IncludesLastItemInRange;
        [XmlIgnore]
        public bool IncludesLastItemInRangeSpecified;
    }

    [XmlType(Namespace = Ns.T)]
    public class FindItemParentType
    {
        [XmlElement("Items", typeof(ArrayOfRealItemsType))]
        public object Item;
        [XmlAttribute]
        public int IndexedPagingOffset;
        [XmlIgnore]
        public bool IndexedPagingOffsetSpecified;
        [XmlAttribute]
        public int TotalItemsInView;
        [XmlIgnore]
        public bool TotalItemsInViewSpecified;
        [XmlAttribute]
        public bool IncludesLastItemInRange;
        [XmlIgnore]
        public bool IncludesLastItemInRangeSpecified;
    }

    // ---- item changes ----

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(ItemChangeDescriptionType))]
    [XmlInclude(typeof(SetItemFieldType))]
    public abstract class ChangeDescriptionType
    {
        [XmlElement("FieldURI", typeof(PathToUnindexedFieldType))]
        public BasePathToElementType Item;
    }

    [XmlType(Namespace = Ns.T)]
    [XmlInclude(typeof(SetItemFieldType))]
    public class ItemChangeDescriptionType : ChangeDescriptionType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public class SetItemFieldType : ItemChangeDescriptionType
    {
        [XmlElement("Item", typeof(ItemType))]
        [XmlElement("Message", typeof(MessageType))]
        public ItemType Item1;
    }

    [XmlType(Namespace = Ns.T)]
    public class ItemChangeType
    {
        [XmlElement("ItemId", typeof(ItemIdType))]
        public BaseItemIdType Item;
        [XmlArrayItem("SetItemField", typeof(SetItemFieldType), IsNullable = false)]
        public ItemChangeDescriptionType[] Updates;
    }

    [XmlType(Namespace = Ns.T)]
    public enum ConflictResolutionType
    {
        NeverOverwrite,
        AutoResolve,
        AlwaysOverwrite,
    }

    [XmlType(Namespace = Ns.T)]
    public enum MessageDispositionType
    {
        SaveOnly,
        SendOnly,
        SendAndSaveCopy,
    }

    [XmlType(Namespace = Ns.T)]
    public enum DisposalType
    {
        HardDelete,
        SoftDelete,
        MoveToDeletedItems,
    }

    // ---- requests ----

    [XmlType(Namespace = Ns.M)]
    [XmlInclude(typeof(FindFolderType))]
    [XmlInclude(typeof(GetFolderType))]
    [XmlInclude(typeof(FindItemType))]
    [XmlInclude(typeof(GetItemType))]
    [XmlInclude(typeof(UpdateItemType))]
    [XmlInclude(typeof(DeleteItemType))]
    public abstract class BaseRequestType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class FindFolderType : BaseRequestType
    {
        public FolderResponseShapeType FolderShape;
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Ns.T, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;
        [XmlAttribute]
        public FolderQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ns.M)]
    public class GetFolderType : BaseRequestType
    {
        public FolderResponseShapeType FolderShape;
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Ns.T, IsNullable = false)]
        public BaseFolderIdType[] FolderIds;
    }

    [XmlType(Namespace = Ns.M)]
    public class FindItemType : BaseRequestType
    {
        public ItemResponseShapeType ItemShape;
        [XmlElement("IndexedPageItemView", typeof(IndexedPageViewType))]
        public BasePagingType Item;
        [XmlArrayItem("DistinguishedFolderId", typeof(DistinguishedFolderIdType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("FolderId", typeof(FolderIdType), Namespace = Ns.T, IsNullable = false)]
        public BaseFolderIdType[] ParentFolderIds;
        [XmlAttribute]
        public ItemQueryTraversalType Traversal;
    }

    [XmlType(Namespace = Ns.M)]
    public class GetItemType : BaseRequestType
    {
        public ItemResponseShapeType ItemShape;
        [XmlArrayItem("ItemId", typeof(ItemIdType), Namespace = Ns.T, IsNullable = false)]
        public BaseItemIdType[] ItemIds;
    }

    [XmlType(Namespace = Ns.M)]
    public class UpdateItemType : BaseRequestType
    {
        [XmlArrayItem("ItemChange", Namespace = Ns.T, IsNullable = false)]
        public ItemChangeType[] ItemChanges;
        [XmlAttribute]
        public ConflictResolutionType ConflictResolution;
        [XmlAttribute]
        public MessageDispositionType MessageDisposition;
        [XmlIgnore]
        public bool MessageDispositionSpecified;
    }

    [XmlType(Namespace = Ns.M)]
    public class DeleteItemType : BaseRequestType
    {
        [XmlArrayItem("ItemId", typeof(ItemIdType), Namespace = Ns.T, IsNullable = false)]
        public BaseItemIdType[] ItemIds;
        [XmlAttribute]
        public DisposalType DeleteType;
    }

    // ---- responses ----

    [XmlType(Namespace = Ns.M)]
    [XmlInclude(typeof(FindFolderResponseType))]
    [XmlInclude(typeof(GetFolderResponseType))]
    [XmlInclude(typeof(FindItemResponseType))]
    [XmlInclude(typeof(GetItemResponseType))]
    [XmlInclude(typeof(UpdateItemResponseType))]
    [XmlInclude(typeof(DeleteItemResponseType))]
    public class BaseResponseMessageType
    {
        public ArrayOfResponseMessagesType ResponseMessages;
    }

    [XmlType(Namespace = Ns.M)]
    public class FindFolderResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class GetFolderResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class FindItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class GetItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class UpdateItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class DeleteItemResponseType : BaseResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.M)]
    public class ArrayOfResponseMessagesType
    {
        [XmlElement("FindFolderResponseMessage", typeof(FindFolderResponseMessageType))]
        [XmlElement("GetFolderResponseMessage", typeof(FolderInfoResponseMessageType))]
        [XmlElement("FindItemResponseMessage", typeof(FindItemResponseMessageType))]
        [XmlElement("GetItemResponseMessage", typeof(ItemInfoResponseMessageType))]
        [XmlElement("UpdateItemResponseMessage", typeof(UpdateItemResponseMessageType))]
        [XmlElement("DeleteItemResponseMessage", typeof(ResponseMessageType))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public ResponseMessageType[] Items;

        [XmlIgnore]
        public ItemsChoiceType[] ItemsElementName;
    }

    [XmlType(Namespace = Ns.M, IncludeInSchema = false)]
    public enum ItemsChoiceType
    {
        FindFolderResponseMessage,
        GetFolderResponseMessage,
        FindItemResponseMessage,
        GetItemResponseMessage,
        UpdateItemResponseMessage,
        DeleteItemResponseMessage,
    }

    [XmlType(Namespace = Ns.M)]
    [XmlInclude(typeof(FindFolderResponseMessageType))]
    [XmlInclude(typeof(FolderInfoResponseMessageType))]
    [XmlInclude(typeof(FindItemResponseMessageType))]
    [XmlInclude(typeof(ItemInfoResponseMessageType))]
    [XmlInclude(typeof(UpdateItemResponseMessageType))]
    public class ResponseMessageType
    {
        public string MessageText;
        public ResponseCodeType ResponseCode;
        [XmlIgnore]
        public bool ResponseCodeSpecified;
        public int DescriptiveLinkKey;
        [XmlIgnore]
        public bool DescriptiveLinkKeySpecified;
        [XmlAttribute]
        public ResponseClassType ResponseClass;
    }

    [XmlType(Namespace = Ns.M)]
    public class FindFolderResponseMessageType : ResponseMessageType
    {
        public FindFolderParentType RootFolder;
    }

    [XmlType(Namespace = Ns.M)]
    public class FolderInfoResponseMessageType : ResponseMessageType
    {
        [XmlArrayItem("Folder", typeof(FolderType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("CalendarFolder", typeof(CalendarFolderType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("ContactsFolder", typeof(ContactsFolderType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("SearchFolder", typeof(SearchFolderType), Namespace = Ns.T, IsNullable = false)]
        [XmlArrayItem("TasksFolder", typeof(TasksFolderType), Namespace = Ns.T, IsNullable = false)]
        public BaseFolderType[] Folders;
    }

    [XmlType(Namespace = Ns.M)]
    public class FindItemResponseMessageType : ResponseMessageType
    {
        public FindItemParentType RootFolder;
    }

    [XmlType(Namespace = Ns.M)]
    [XmlInclude(typeof(UpdateItemResponseMessageType))]
    public class ItemInfoResponseMessageType : ResponseMessageType
    {
        public ArrayOfRealItemsType Items;
    }

    [XmlType(Namespace = Ns.M)]
    public class UpdateItemResponseMessageType : ItemInfoResponseMessageType
    {
    }

    [XmlType(Namespace = Ns.T)]
    public enum ResponseClassType
    {
        Success,
        Warning,
        Error,
    }

    [XmlType(Namespace = Ns.T)]
    public enum ResponseCodeType
    {
        NoError,
        ErrorAccessDenied,
        ErrorAccountDisabled,
        ErrorADOperation,
        ErrorADSessionFilter,
        ErrorADUnavailable,
        ErrorAutoDiscoverFailed,
        ErrorBatchProcessingStopped,
        ErrorCannotDeleteObject,
        ErrorChangeKeyRequired,
        ErrorChangeKeyRequiredForWriteOperations,
        ErrorConnectionFailed,
        ErrorCorruptData,
        ErrorCrossMailboxMoveCopy,
        ErrorCrossSiteRequest,
        ErrorDataSizeLimitExceeded,
        ErrorDeleteDistinguishedFolder,
        ErrorExceededConnectionCount,
        ErrorExceededFindCountLimit,
        ErrorExceededSubscriptionCount,
        ErrorFolderCorrupt,
        ErrorFolderNotFound,
        ErrorFolderPropertRequestFailed,
        ErrorImpersonateUserDenied,
        ErrorImpersonationDenied,
        ErrorImpersonationFailed,
        ErrorIncorrectSchemaVersion,
        ErrorIncorrectUpdatePropertyCount,
        ErrorInternalServerError,
        ErrorInternalServerTransientError,
        ErrorInvalidChangeKey,
        ErrorInvalidExchangeImpersonationHeaderData,
        ErrorInvalidIdEmpty,
        ErrorInvalidIdMalformed,
        ErrorInvalidIdNotAnItemAttachmentId,
        ErrorInvalidImpersonationHeader,
        ErrorInvalidOperation,
        ErrorInvalidPagingMaxRows,
        ErrorInvalidPropertyForOperation,
        ErrorInvalidPropertyRequest,
        ErrorInvalidPropertySet,
        ErrorInvalidRequest,
        ErrorInvalidServerVersion,
        ErrorInvalidSid,
        ErrorInvalidSmtpAddress,
        ErrorIrresolvableConflict,
        ErrorItemCorrupt,
        ErrorItemNotFound,
        ErrorItemPropertyRequestFailed,
        ErrorMailboxLogonFailed,
        ErrorMailboxMoveInProgress,
        ErrorMailboxStoreUnavailable,
        ErrorMessageSizeExceeded,
        ErrorMimeContentConversionFailed,
        ErrorMoveCopyFailed,
        ErrorNameResolutionNoMailbox,
        ErrorNoPublicFolderReplicaAvailable,
        ErrorNoRespondingCASInDestinationSite,
        ErrorNonExistentMailbox,
        ErrorNotEnoughMemory,
        ErrorObjectTypeChanged,
        ErrorProxyRequestNotAllowed,
        ErrorQuotaExceeded,
        ErrorSchemaValidation,
        ErrorServerBusy,
        ErrorStaleObject,
        ErrorTimeoutExpired,
        ErrorUnsupportedMimeConversion,
        ErrorWrongServerVersion,
        ErrorWrongServerVersionDelegate,
    }
}
