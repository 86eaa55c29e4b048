/*
 * WCF contract with a parameterless Ping and a SetWebAddress operation that [CheckRole] limits to
 * Role.Administrators, with WebAuthorizationError declared as its typed fault.
 */
using System.ServiceModel;
using ALService.Security;

namespace ALService.Contracts
{
    [ServiceContract]
    interface IWebSetup
    {
        [OperationContract]
        void Ping();

        [OperationContract]
        [FaultContract(typeof(WebAuthorizationError))]
        [CheckRole(RoleName = Role.Administrators)]
        void SetWebAddress(string url);
    }
}
