/*
 * Decides whether a user is in a role by checking recursive membership in each role group, first
 * on the local machine and then in the domain. Any returns true at the first group that contains
 * the user's SID, and a group whose lookup throws is logged and counted as not containing the
 * user.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using ALService.Infrastructure;
using System.DirectoryServices;

namespace ALService.Security.RoleCheckers
{
    class RecGroupChecker : IRoleChecker
    {
        public bool UserIsInRole(SecurityEntity user, IEnumerable<SecurityEntity> records)
        {
            return records.Select(x => x.Sid).Any(groupSid =>
            {
                try
                {
                    // The record's SID string is turned into an account name because
                    // FindByIdentity is called with that name in both contexts.
                    string groupName = new SecurityIdentifier(groupSid).Translate(typeof(NTAccount)).Value;

                    using (var ctx = new PrincipalContext(ContextType.Machine))
                    using (var group = GroupPrincipal.FindByIdentity(ctx, groupName))
                    {
                        if (group != null)
                        {
                            var membersResult = group.GetMembers(recursive: true);
                            if (membersResult.Any(x => x.Sid.Equals(user.CastedSid)))
                                return true;
                        }
                    }

                    // Reached when the group is missing locally or the user is not among its local
                    // members.
                    using (var ctx = new PrincipalContext(ContextType.Domain))
                    using (var group = GroupPrincipal.FindByIdentity(ctx, groupName))
                    {
                        if (group != null)
                        {
                            var membersResult = group.GetMembers(recursive: true);
                            return membersResult.Any(x => x.Sid.Equals(user.CastedSid));
                        }
                    }
                }
                catch (Exception err)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.Security, err);
                }
                return false;
            });
            
        }

    }
}
