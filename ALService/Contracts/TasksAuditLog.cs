/*
 * Declares a duplex WCF contract for task sessions. Clients query session elements, reports and
 * detail flags, and the service pushes element changes back over the same channel through
 * ITasksAuditLogCallback. Query operations carry [CheckLicense] with a LicenseInfo fault, while
 * one-way operations return at once and cannot deliver faults to the caller.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ALService.License;
using ALService.Tasks;
using ALService.Contracts.SessionExtensions;

namespace ALService.Contracts
{
    interface ITasksAuditLogCallback
    {
        /// <summary>
        /// One-way, so the service does not wait for the client to handle the change; the known
        /// types let a derived element such as InvestigationResultData travel where SessionElemData
        /// is declared.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(SessionElemData))]
        [ServiceKnownType(typeof(InvestigationResultData))]
        void OnSessionElementChanged(SessionElemData element, SessionChangeTypes changeType);
    }
    
    /// <summary>
    /// Known types placed on the contract apply to every operation in it, including
    /// GetSessionElements and GetReport.
    /// </summary>
    [ServiceContract (CallbackContract = typeof(ITasksAuditLogCallback))]        
    [ServiceKnownType(typeof(SessionElemData))]
    [ServiceKnownType(typeof(InvestigationResultData))]
    interface ITasksAuditLog
    {
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        SessionElemData[] GetSessionElements(String sid);

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        SessionElemData GetReport(Int32 id);

        [OperationContract (IsOneWay=true)]
        void Refresh();
        
        [OperationContract(IsOneWay = true)]
        void PrintLog(String txt);

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        bool HasDetails(string sid);

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        IEnumerable<string> SidsWithDetails(IEnumerable<string> sids);

        [OperationContract(IsOneWay = true)]
        void SubscribeOnTasks();

        [OperationContract (IsOneWay=true)]
        void StopExecution(Int32 id);

        [OperationContract]
        Boolean IsUserExamining(string sid);
    }
}
