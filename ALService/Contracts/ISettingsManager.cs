/*
 * Declares the WCF service contract for reading and changing managed objects and notification
 * settings. Every operation except ResetSettings is marked [CheckLicense] and declares LicenseInfo
 * as a typed fault, so a client can receive that fault as FaultException<LicenseInfo>.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ALService.Entities.ManagedObjects;
using ALService.License;

namespace ALService.Contracts
{
    [ServiceContract]
    interface ISettingsManager
    {
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        ManagedObject[] GetManagedObjects();
        
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        bool AddManagedObject(ManagedObjectTypes type, string name);
        
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        bool RemoveManagedObject(ManagedObjectTypes type, string name);
        
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        bool RemoveAllManagedObjects();

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        NotificationsSettings GetNotificationsSettings();

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        void SetNotificationsSettings(NotificationsSettings settings);

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        bool WasSetup();

        /// <summary>
        /// ResetSettings has neither [CheckLicense] nor a LicenseInfo fault contract, so a
        /// LicenseInfo fault is not part of its declared shape.
        /// </summary>
        [OperationContract]
        bool ResetSettings(IEnumerable<ManagedObject> objects);
    }
}
