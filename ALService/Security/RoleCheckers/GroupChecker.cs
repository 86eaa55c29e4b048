/*
 * Decides whether a user belongs to any of a set of role groups by reading the user's Windows
 * token groups. The user's SID is located in Active Directory to get a user principal name,
 * falling back to one built from the translated account name, and that UPN opens a WindowsIdentity
 * whose group SIDs are intersected with the role SIDs plus BUILTIN\Administrators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using ALService.Infrastructure;

namespace ALService.Security.RoleCheckers
{
    class GroupChecker : IRoleChecker
    {
        public bool UserIsInRole(SecurityEntity user, IEnumerable<SecurityEntity> records)
        {
            try
            {
                string accName;
                // The SID string is escaped before going into the LDAP filter; the search runs
                // against the default directory root.
                using (var searcher = new System.DirectoryServices.DirectorySearcher(string.Format("(&(objectclass=user)(objectsid={0}))", EscapeLdapFilterValue(user.Sid))))
                using (var found = searcher.FindAll())
                {
                    accName = found
                        .Cast<System.DirectoryServices.SearchResult>()
                        .Select(x => 
                        { 
                            // A matching user without a userprincipalname attribute gets a UPN
                            // built from its SID instead.
                            if (x.Properties["userprincipalname"].Count == 0)
                                return GetUPNFromSID(user.CastedSid);
                            return (string)x.Properties["userprincipalname"][0];
                        })
                        .FirstOrDefault();
                }

                if (accName == null)
                    accName = GetUPNFromSID(user.CastedSid);
                var groupsResult = new WindowsIdentity(accName).Groups.Select(x => x.Translate(typeof(SecurityIdentifier))).Cast<SecurityIdentifier>();

                SecurityIdentifier administratorsSid =
                    new NTAccount("BUILTIN\\Administrators").Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                var rolesIDs = records.Select(x => x.CastedSid).ToList();
                // Members of the local Administrators group pass regardless of the configured
                // roles.
                rolesIDs.Add(administratorsSid);
                return groupsResult.Intersect(rolesIDs).Count() != 0;
            }
            catch (Exception err)
            {
                // Any failure along the way is logged and the user is treated as not in the role.
                TraceLog.Instance.TraceWarning(TraceSubsystem.Security, err);
            }
            return false;
        }

        private static string EscapeLdapFilterValue(string value)
        {
            // Escapes characters that have meaning in an LDAP filter as a backslash plus two hex
            // digits, for example a*b becomes a\2ab; null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append(@"\5c"); break;
                    case '*': escaped.Append(@"\2a"); break;
                    case '(': escaped.Append(@"\28"); break;
                    case ')': escaped.Append(@"\29"); break;
                    case '\0': escaped.Append(@"\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        private string GetUPNFromSID(SecurityIdentifier sid)
        {
            string accountName = sid.Translate(typeof(NTAccount)).Value;
            string netbiosDomain = accountName.Split('\\')[0];
            string userName = accountName.Split('\\')[1];
            using (Domain d = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, netbiosDomain)))
            {
                return userName + "@" + d.Name;
            }
        }
    }
}
