/*
 * Predicate over a SecurityIdentifier; true means the account passes the filter.
 */
using System.Security.Principal;

namespace ALService.EventWatch.UserFilters
{
    interface IUserFilter
    {
        bool Satisfies(SecurityIdentifier sid);
    }
}
