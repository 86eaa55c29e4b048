/*
 * Declares the WCF contract for managing security entities and checking a caller's access. Entity
 * reads and edits carry CheckLicense with a LicenseInfo fault. The two access checks carry
 * CheckRole with a WebAuthorizationError fault instead, and CheckSettingsAccess names the
 * Administrators role. The overloaded GetEntities is exposed as GetEntitiesByRole, because WCF
 * needs unique operation names within a contract. GetSidFromLdapPath carries no attributes at all.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ALService.License;
using ALService.Security;

namespace ALService.Contracts
{
    [ServiceContract]
    public interface ISecuritySettings
    {
        [CheckLicense]
		[FaultContract(typeof(LicenseInfo))]
        [OperationContract]
        SecurityEntity[] GetEntities();

        [FaultContract(typeof(LicenseInfo))]
        [OperationContract(Name = "GetEntitiesByRole")]
        [CheckLicense]
		SecurityEntity[] GetEntities(string role);

        [OperationContract]
        [CheckLicense]
        [FaultContract(typeof(LicenseInfo))]
        void AddEntity(SecurityEntity entity);

        [CheckLicense]
		[FaultContract(typeof(LicenseInfo))]
        [OperationContract]
        void RemoveEntity(SecurityEntity entity);

        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckRole]
        void CheckProgramAccess();

        [CheckRole(RoleName = "Administrators")]
        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        void CheckSettingsAccess();

        [OperationContract]
		string GetSidFromLdapPath(string ldapPath);

        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        [CheckLicense]
        void ChangeSecurityEntities(IEnumerable<SecurityEntityChanging> changes);
    }
}
