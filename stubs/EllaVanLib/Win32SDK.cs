// Stands in for the maker's Win32 helper (EllaVanLib.Win32SDK); only the member the service calls,
// written from its caller. The account check is an LDAP bind to the domain with the credentials.
using System;
using System.DirectoryServices;

namespace EllaVanLib
{
    public static partial class Win32SDK
    {
        /// <summary>
        /// True when domain\user logs on with pwd; otherwise false with the reason in err.
        /// </summary>
        public static bool CheckSchedTaskAccount(string domain, string user, string pwd, ref string err)
        {
            try
            {
                using (var entry = new DirectoryEntry("LDAP://" + domain, domain + "\\" + user, pwd, AuthenticationTypes.Secure))
                {
                    entry.RefreshCache(new[] { "distinguishedName" });
                }
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }
    }
}
