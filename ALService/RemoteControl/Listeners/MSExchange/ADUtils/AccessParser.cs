using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
    /// <summary>
    /// Decides whether a user may create child objects, from ACEs on the user's own SID and on the
    /// groups listed in memberOf.
    /// </summary>
    class AccessParser
    {
        protected SecurityIdentifier PSID;
        protected string PDomain;
        protected ADNavigator CachedDomain;
        protected ADNavigator CachedUser;
        protected List<string> CachedGroups = new List<string>();

        protected AccessParserAType AccessRule = AccessParserAType.NotSpecified;
        protected AccessParserAType PersonalAccessRule = AccessParserAType.NotSpecified;

        public AccessParser(SecurityIdentifier sid, String domain)
        {
            PSID = sid;
            PDomain = domain;

            CachedDomain = new ADNavigator(PDomain);
            CachedUser = CachedDomain.GetObjectBySID(PSID);

            if (CachedUser == null)
                throw new ADNavigatorException("There is no such SID in domain.");

            PropertyValueCollection memberOf = CachedUser.GetPropertyValues("memberOf");

            if (memberOf == null)
                return;

            foreach (object group in memberOf)
            {
                CachedGroups.Add(group.ToString());
            }

            // Sorted case-insensitively so ReadACE can binary search with the same comparer.
            CachedGroups.Sort(new StringCIComparer());
        }

        /// <summary>
        /// Needs at least one Allow and no Deny; one Deny, personal or group, refuses access.
        /// </summary>
        public bool IsAccessAllowed()
        {
            if (AccessRule == AccessParserAType.NotSpecified && PersonalAccessRule == AccessParserAType.NotSpecified)
                return false;
            else
                if (AccessRule == AccessParserAType.Deny || PersonalAccessRule == AccessParserAType.Deny)
                    return false;
                else
                    return true;
        }

        public bool IsPersonalAccessDeny()
        {
            return PersonalAccessRule == AccessParserAType.Deny;
        }

        /// <summary>
        /// Only ACEs that include CreateChild count. A Deny always overrides, while an Allow is
        /// recorded only while no rule is set, so ACE order never turns a Deny into an Allow. ACEs
        /// whose SID is not found in the domain are ignored.
        /// </summary>
        public void ReadACE(ActiveDirectoryAccessRule ace)
        {
            SecurityIdentifier sid = new SecurityIdentifier(ace.IdentityReference.ToString());
            ADNavigator container = CachedDomain.GetObjectBySID(sid);

            if (container == null)
                return;

            if (sid.Equals(PSID))
            {
                if ((ace.ActiveDirectoryRights & ActiveDirectoryRights.CreateChild) == ActiveDirectoryRights.CreateChild)
                    if (ace.AccessControlType == AccessControlType.Deny)
                    {
                        PersonalAccessRule = AccessParserAType.Deny;
                        return;
                    }
                    else if (ace.AccessControlType == AccessControlType.Allow && PersonalAccessRule == AccessParserAType.NotSpecified)
                    {
                        PersonalAccessRule = AccessParserAType.Allow;
                        return;
                    }
            }
            else if (CachedGroups.BinarySearch(container.DistinguishedName, new StringCIComparer()) >= 0)
            {
                if ((ace.ActiveDirectoryRights & ActiveDirectoryRights.CreateChild) == ActiveDirectoryRights.CreateChild)
                    if (ace.AccessControlType == AccessControlType.Deny)
                        AccessRule = AccessParserAType.Deny;
                    else if (AccessRule == AccessParserAType.NotSpecified)
                        AccessRule = AccessParserAType.Allow;
            }
        }
    }
}
