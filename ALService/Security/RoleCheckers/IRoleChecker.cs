/*
 * Tests a user SecurityEntity against a sequence of SecurityEntity records for role membership.
 */
using System.Collections.Generic;

namespace ALService.Security.RoleCheckers
{
    interface IRoleChecker
    {
        bool UserIsInRole(SecurityEntity user, IEnumerable<SecurityEntity> records);
    }
}
