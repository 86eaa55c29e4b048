/*
 * Contract to read and replace the remote-control settings as a whole. Both operations carry
 * CheckLicense and can return a LicenseInfo fault.
 */
using System.ServiceModel;
using ALService.License;
using ALService.RemoteControl;

namespace ALService.Contracts
{
    [ServiceContract]
    public interface IRemoteControlSettings
    {
        [CheckLicense]
        [OperationContract]
        [FaultContract(typeof(LicenseInfo))]
        RemoteControlSettings GetRemoteControlSettings();

        [CheckLicense]
        [FaultContract(typeof(LicenseInfo))]
        [OperationContract]
        void SetRemoteControlSettings(RemoteControlSettings settings);
    }
}
