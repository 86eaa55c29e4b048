/*
 * WCF contract with a single request-reply operation that takes a SID string and returns a string.
 */
using System.ServiceModel;

namespace ALService.Contracts
{
    [ServiceContract]
    interface IUtilsService
    {
        [OperationContract]
        string ResolveSID(string sid);
    }
}
