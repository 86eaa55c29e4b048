/*
 * Grants a role to any user at all whenever the role's records contain the well-known Everyone
 * (World, S-1-1-0) SID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using ALService.Infrastructure;

namespace ALService.Security.RoleCheckers
{
    class EveryoneUserChecker : IRoleChecker
    {
        public bool UserIsInRole(
            SecurityEntity user, IEnumerable<SecurityEntity> records)
        {
            // The user is not examined; an empty record set gives false.
            return records.Any(IsEveryone);
        }

        private SecurityIdentifier GetEveryoneGroupSid()
        {
            return new SecurityIdentifier(WellKnownSidType.WorldSid, null);
        }

        private bool IsEveryone(SecurityEntity entity)
        {
            try
            {
                // A SID that cannot be read or compared is logged and counted as not Everyone, so
                // other records are still checked.
                return entity.CastedSid.Equals(this.GetEveryoneGroupSid());
            }
            catch (Exception exc)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Security, exc);
                return false;
            }
        }
    }
}
