/*
 * Declares the duplex WCF contract over the collection of account objects, plus a separate
 * contract for bulk add and remove. A client subscribes with SubscribeOnALInfo, and the callback
 * contract carries each collection change with the object and the locked and not-locked counts.
 * Each IALInfoStream operation takes a single Stream parameter, the shape WCF requires for a
 * streamed message body.
 */
using System.IO;
using System.ServiceModel;
using ALService.Contracts;
using ALService.Security;
using ALService.License;

namespace ALService.Entities.ALInfos
{
    /// <summary>
    /// AsAll is -1 so it never equals an actual state; AsUnknown is 0, the value an unset field
    /// holds.
    /// </summary>
    public enum AccountState
    {
        AsAll = -1,
        AsUnknown = 0,
        AsLocked = 1,
        AsUnlocked = 2,
    }

    public enum CollectionChangeTypes
    { 
        Add,
        Remove,
        Modify,
    }

    public interface IALInfoCallback
    {
        /// <summary>
        /// One-way, so the service does not block while the client handles the change.
        /// </summary>
        [OperationContract (IsOneWay = true)]
        void OnCollectionChanged(CollectionChangeTypes type, ALObjData obj, int lockedCount, int notLockedCount);
    }
    
    [ServiceContract(CallbackContract=typeof(IALInfoCallback))] 
    public interface IALInfo : ISubscribable
    {
        [OperationContract(IsOneWay = true)]
        void SubscribeOnALInfo();

        [OperationContract]
        void AddALObjByLDAPPath(string ldapALObj);

        [OperationContract]
        void AddALObjByName(string upnALObj);

        [OperationContract]
        void RemoveALObj(string sidALObj);

        [OperationContract]
        ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria);
        
        [OperationContract]
        ALObjTransferModel FindALObjects(string name, int from, int count);

        [OperationContract]
        int LockedCount();

        [OperationContract]
        int UnlockedCount();

        [OperationContract]
        bool Contains(string sid);

        [OperationContract]
        ALObjTransferModel GetAllObjects(bool locked, bool notlocked);
    }

    [ServiceContract]
    public interface IALInfoStream
    {
        /// <summary>
        /// Both stream operations are checked for license and role, and each check has its own
        /// declared fault type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckLicense]
        [CheckRole]
        void AddALObjects(Stream stream);

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckLicense]
        [CheckRole]
        void RemoveALObjects(Stream stream);

    }

    /// <summary>
    /// SbNone is -1, so SbName starts at 0 and every member sits one below its SortingColumn match,
    /// e.g. SbWorkstation is 1 while SortingColumn.Workstation is 2, so a plain numeric cast
    /// between the two enums shifts the column.
    /// </summary>
    public enum SortBy
    {
        SbNone = -1,
        SbName,
        SbWorkstation,
        SbDC,
        SbBadPwCount,
        SbLockoutTime,
        SbLockoutCount,
        SbStatus,
    }

    public enum SortOrder
    {
        SoAscending,
        SoDescending
    }
}
