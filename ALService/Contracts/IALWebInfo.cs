/*
 * Declares the WCF contract that callers use to manage AL objects, queue tasks, and read
 * investigation results, session elements and activity reports. Most operations carry both
 * CheckRole and CheckLicense, and declare WebAuthorizationError and LicenseInfo as the faults they
 * may return. AddTaskAndGetID checks role only. GetLicenseInfo, GetTaskStatus,
 * GetSessionIdByTaskId, ResolveSID, LockedCount and NotLockedCount carry no check or fault
 * attributes. The ServiceKnownType attributes register InvestigationResultData and SessionElemData
 * with the serializer.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;
using ALService.License;
using ALService.Security;

namespace ALService.Contracts
{
    [ServiceContract]
    [ServiceKnownType(typeof(SessionExtensions.InvestigationResultData))]
    [ServiceKnownType(typeof(SessionElemData))]
    interface IALWebInfo
    {
        /// <summary>
        /// Takes nothing and returns nothing, so the caller learns the outcome only from whether
        /// one of the declared faults comes back.
        /// </summary>
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        [OperationContract]
        [CheckLicense]
        void CheckOnHelpDeskOperator();

        /// <summary>
        /// Identifies the object by an LDAP path, while AddAlObjByName below takes a plain name.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        void AddALObjByLDAPPath(string ldpath);

        [OperationContract]
        [CheckLicense]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        [FaultContract(typeof(WebAuthorizationError))]
        void AddAlObjByName(string name);

        /// <summary>
        /// Identifies the object by its SID string, the same key that AddTask and the Get
        /// operations take.
        /// </summary>
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        [OperationContract]
        [CheckLicense]
        void RemoveALObj(string sidALObj);

        /// <summary>
        /// Returns one page of objects. From and count pick the window, locked and notlocked choose
        /// which lock states to include, criteria filters the list, and column with type set the
        /// ordering.
        /// </summary>
        [CheckLicense]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        [FaultContract(typeof(WebAuthorizationError))]
        [OperationContract]
        ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria, SortingColumn column, SortingType type);

        /// <summary>
        /// Searches by name with its own from/count paging and returns the same transfer model as
        /// TakeALObjects.
        /// </summary>
        [CheckLicense]
        [FaultContract(typeof(WebAuthorizationError))]
        [OperationContract]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        ALObjTransferModel FindALObjects(string name, int from, int count);

        /// <summary>
        /// The default empty additionalParameter only lets C# callers of this interface omit the
        /// argument. IScheduler declares the same signature as a one-way operation.
        /// </summary>
        [OperationContract]
        [CheckLicense]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        [FaultContract(typeof(WebAuthorizationError))]
        void AddTask(TaskTypes tt, string ALObjSID, string additionalParameter = "");

        [CheckLicense]
        [FaultContract(typeof(WebAuthorizationError))]
        [OperationContract]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        SessionExtensions.InvestigationResultData GetInvestigationResult(string targetSid);

        /// <summary>
        /// Returns the same result type as GetInvestigationResult, but selects it by an extra
        /// numeric id alongside the target SID.
        /// </summary>
        [CheckLicense]
        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        SessionExtensions.InvestigationResultData GetInvestigationResultById(string targetSid, int id);

        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckLicense]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        IEnumerable<SessionExtensions.UserActivity> GetReport(string targetSid);

        /// <summary>
        /// Selects activity by a time window instead of by target SID.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckLicense]
        [CheckRole]
        [FaultContract(typeof(LicenseInfo))]
        IEnumerable<SessionExtensions.UserActivity> GetReportByTime(DateTime from, DateTime to);

        [CheckRole]
        [FaultContract(typeof(WebAuthorizationError))]
        [FaultContract(typeof(LicenseInfo))]
        [OperationContract]
        [CheckLicense]
        ALObjData GetALObj(string targetSid);

        [OperationContract]
        [CheckRole]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckLicense]
        [FaultContract(typeof(LicenseInfo))]
        SessionElemData GetSessionElem(int id);

        /// <summary>
        /// Carries no role or license attribute and no fault contract, unlike the operations around
        /// it.
        /// </summary>
        [OperationContract]
        LicenseInfo GetLicenseInfo();

        /// <summary>
        /// Checks role but not license. Unlike AddTask, it returns an integer id that GetTaskStatus
        /// and GetSessionIdByTaskId take as their taskId.
        /// </summary>
        [CheckRole]
        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        int AddTaskAndGetID(TaskTypes tt, string ALObjSID, string additionalParameter);

        [OperationContract]
        Tasks.TaskStatuses GetTaskStatus(int taskId);

        [OperationContract]
        int GetSessionIdByTaskId(int taskId);

        [OperationContract]
        string ResolveSID(string sid);

        [OperationContract]
        int LockedCount();

        [OperationContract]
        int NotLockedCount();
    }
}
