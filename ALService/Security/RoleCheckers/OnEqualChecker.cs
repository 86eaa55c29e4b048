/*
 * Grants the role when any record equals the user under SecurityEntity's equality operator. Any
 * exception, such as a null record list, is swallowed and yields false.
 */
using System.Collections.Generic;
using System.Linq;

namespace ALService.Security.RoleCheckers
{
    class OnEqualChecker : IRoleChecker
    {
        #region IRoleChecker Members

        public bool UserIsInRole(SecurityEntity user, IEnumerable<SecurityEntity> records)
        {
            try
            {
                return records.Any(x => user == x);
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
