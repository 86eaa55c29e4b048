/*
 * Holds only when the user's own Role is not "Administrators" but the role provider still reports
 * the user's FullName in "Administrators".
 */
using System;
using System.Collections.Generic;
using ALService.Security;

namespace ALService.Security.RoleCheckers
{
    class OnAdminChecker : IRoleChecker
    {
        public bool UserIsInRole(SecurityEntity user, IEnumerable<SecurityEntity> records)
        {
            return !user.Role.Equals("Administrators") &&
                    new ALRoleProvider().IsUserInRole(user.FullName, "Administrators");
        }
    }
}
