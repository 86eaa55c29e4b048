// Stands in for the maker's Exchange helper (EllaVanLib.Exchange.ExchUtils); only the member the
// service calls, written from its caller: the Exchange organisations of a domain, read over LDAP.
using System.Collections.Generic;
using System.DirectoryServices;

namespace EllaVanLib.Exchange
{
    public static partial class ExchUtils
    {
        /// <summary>
        /// Names of the Exchange organisations in the domain's configuration partition
        /// (CN=Microsoft Exchange,CN=Services,CN=Configuration,...); empty when Exchange is absent.
        /// </summary>
        public static string[] GetExchOrganizations(string domain)
        {
            var result = new List<string>();
            using (var rootDse = new DirectoryEntry("LDAP://" + domain + "/RootDSE"))
            {
                string configNC = rootDse.Properties["configurationNamingContext"][0].ToString();
                using (var services = new DirectoryEntry("LDAP://" + domain + "/CN=Services," + configNC))
                using (var searcher = new DirectorySearcher(services, "(&(objectClass=msExchConfigurationContainer)(cn=Microsoft Exchange))", new[] { "cn" }, SearchScope.OneLevel))
                {
                    SearchResult exchange = searcher.FindOne();
                    if (exchange == null)
                        return result.ToArray();
                    using (var container = exchange.GetDirectoryEntry())
                    using (var orgs = new DirectorySearcher(container, "(objectClass=msExchOrganizationContainer)", new[] { "name" }, SearchScope.OneLevel))
                    using (SearchResultCollection found = orgs.FindAll())
                    {
                        foreach (SearchResult org in found)
                            result.Add(org.Properties["name"][0].ToString());
                    }
                }
            }
            return result.ToArray();
        }
    }
}
