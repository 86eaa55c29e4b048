/*
 * Plugin that examines an account SID on a computer for a caller SID; it takes an
 * InvestigationResult and returns one, so a result can pass from one investigator to the next.
 */
using System.Security.Principal;
using ALService.Plugins;
using ALService.Examination.Results;

namespace ALService.Examination
{
    public interface IInvestigator : IPlugin
    {
        InvestigationResult Investigate(
            SecurityIdentifier sid, 
            string computerName,
            SecurityIdentifier caller,
            InvestigationResult result);
    }
}
