/*
 * Plugs the drive-mapping check into the examination framework by supplying its description,
 * priority, a registry-based validator and the chain of steps that runs the investigation.
 */
using ALService.Examination;
using ALService.Examination.Results;
using ALService.Examination.Validators;
using System.Security.Principal;

namespace DrivesInvestigator
{
    public class DriveInvestigator : DefaultInvestigator<DriveInvestigationResult>
    {
        protected override string TaskDescription
        {
            get
            {
                return Strings.TaskDescription;
            }
        }

        public override InvestigationResult ControlledInvestigate(DriveInvestigationResult result, SecurityIdentifier sid, string computerName, SecurityIdentifier caller)
        {
            // Only one WMI step does any work: CheckWMIOnFailedSids when the registry path
            // succeeded, WMILoadDrivesFromRegistry when it failed, since neither step changes
            // wmiNeeded. Examine must come after both so that every drive has been collected.
            return ResolveSID(result, sid)
                .Cast<DriveInvestigationResult>()
                .LoadProfilePaths().LoadUserKeysToRegistry().LoadDrivesFromRegistry().CheckWMIOnFailedSids().WMILoadDrivesFromRegistry()
                .Examine()
                .FinishedSuccessfull();
        }

        public override int Priority
        {
            get
            {
                return -10;
            }
        }

        public override IValidator Validator
        {
            get
            {
                return new RegistryKeyValidator("doNotExamineDriveMaps", "0", "0");
            }
        }
    }
}
