/*
 * Contract to read license state, or to enter a license from a name, count and code, returning
 * whether it was accepted.
 */
using System.ServiceModel;
using ALService.License;

namespace ALService.Contracts
{
    [ServiceContract]
    interface ILicenseManager
    {
        [OperationContract]
        LicenseInfo GetLicenseInfo();

        [OperationContract]
        bool EnterLicense(string name, string count, string code);
    }
}
