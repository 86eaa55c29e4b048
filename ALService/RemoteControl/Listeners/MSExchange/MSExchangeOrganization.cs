using System;
using System.Collections.Generic;
using System.DirectoryServices;
using ALService.Infrastructure;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;
using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils;

namespace ALService.RemoteControl.Listeners.MSExchange
{
    public class MSExchangeOrganization
    {
        string pDomain;
        string pOrg;

        public override string ToString()
        {
            return "Exchange organization " + pDomain + @"\" + pOrg;
        }
        
        public MSExchangeOrganization(string domain, string org)
        {
            pDomain = domain;
            pOrg = org;
        }


        /// <summary>
        /// Picks the client implementation from the server's AD version string; returns null when
        /// the server is not found or the version is unknown or unreadable.
        /// </summary>
        public IExchangeServer GetExchangeServer(string exchServerName)
        {
            IExchangeServer serv = null;
            ADNavigator adn = ADNavigator.ExchangeServer(pDomain, exchServerName);
            if (adn == null)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,
                                               ToString() + ": Exchange server '" + exchServerName + "' not found.");
                return null;
            }
            string verInfo = adn.ExchangeServerVersion;
            if (verInfo != null)
            {
                // Characters 8 and 9 of the version string pick the family; a string shorter than
                // 10 characters throws here.
                switch (verInfo.Substring(8, 2))
                {
                    case "6.":     // Exchange Server 2000/2003
                        serv = new MSExchangeUtils.DAV.ExchDavServer(pDomain, exchServerName, this);
                        break;
                    case "8.":     // Exchange Server 2007
                        serv = new MSExchangeUtils.SOAP7.ExchSoap7Server(pDomain, exchServerName, this);
                        break;
                    case "14":     // Exchange Server 2010
                        serv = new ExchSoap10Server(pDomain, exchServerName, this);
                        break;
                    case "15":     // Exchange Server 2013
                        serv = new ExchSoap13Server(pDomain, exchServerName, this);
                        break;
                    default:
                        TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,
                                                       "Unsupported MS Exchange server version '{0}' ({1}).",
                                                       verInfo,
                                                       adn.DistinguishedName);
                        break;
                }
            }
            else
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl,
                                               "Cant get version of exchange server " +exchServerName);
            }
            return serv;
        }

        /// <summary>
        /// Returns the names to use for client access: the server itself for "6." versions,
        /// otherwise the site's client access arrays, or the server itself if it has that role, or
        /// every client access server on the site. Returns null when nothing is found.
        /// </summary>
        public string[] GetArrayClientAccessRoleDNSForServer(string exchServerName)
        {
            string[] servers = null;
            ADNavigator adnServ = ADNavigator.ExchangeServer(pDomain, exchServerName);
            if (adnServ == null)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,
                                               ToString() + ": Exchange server '" + exchServerName + "' not found.");
            }
            else
            {
                string verInfo = adnServ.ExchangeServerVersion;
                TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl,
                    "ADNServ.ExchangeServerVersion: {0}", verInfo);
                // As in GetExchangeServer, an unreadable version gives a null result.
                if (verInfo == null)
                    return null;
                if (verInfo.Substring(8, 2) != "6.")
                {
                    string serverSiteDN = adnServ.ExchangeServerSite;
                    TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl,
                        "ADNServ.ExchangeServerSite: {0}", serverSiteDN);
                    if (string.IsNullOrEmpty(serverSiteDN))
                    {
                        TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,
                                                       ToString() + ": Cannot read exchange server '" + exchServerName + "' site.");
                    }
                    else
                    {
                        ADNavigator adnEO = ADNavigator.ExchangeOrganization(pDomain, pOrg);
                        List<ADNavigator> adnCAArrs = adnEO.NestedExchangeClientAccessArrays(serverSiteDN);
                        if ((adnCAArrs == null) || (adnCAArrs.Count == 0))
                        {
                            if ((adnServ.ExchangeServerRoles & ExchangeServerRoles.ClientAccess) != 0)
                            {
                                TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl,
                                    "ADNServ.ExchangeServerRoles have ExchangeServerRoles.ClientAccess Role");
                                servers = new string[1];
                                servers[0] = GetNetBiosAddress(adnServ);
                            }
                            else
                            {
                                List<ADNavigator> adns = adnEO.NestedExchangeServersWithClientAccessRoleOnSite(serverSiteDN);
                                if ((adns == null) || (adns.Count == 0))
                                {
                                    TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,
                                                                   ToString() + ": AD Site '" + serverSiteDN +
                                                                   "' have no Exchange servers with cklient access role.");
                                }
                                else
                                {
                                    servers = new string[adns.Count];
                                    for (int i = 0; i < adns.Count; i++)
                                        servers[i] = GetNetBiosAddress(adns[i]);
                                }
                            }
                        }
                        else
                        {
                            // Array entries are TCP/IP addresses from networkAddress, and an entry
                            // is null when no such address exists; all other paths return AD
                            // names.
                            servers = new string[adnCAArrs.Count];
                            for (int i = 0; i < adnCAArrs.Count; i++)
                                servers[i] = GetTCPIPAddress(adnCAArrs[i]);
                        }
                    }
                }
                else
                {
                    servers = new string[1];
                    servers[0] = GetNetBiosAddress(adnServ);
                }
            }
            return servers;
        }

        public string GetClientAccessRoleDNSForServer(string exchServerName)
        {
            // Only the first candidate is used; null when there are none.
            string[] dns = GetArrayClientAccessRoleDNSForServer(exchServerName);
            string result = null;
            if (dns != null && dns.Length > 0)
            {
                result = dns[0];
            }

            return result;
        }

        public string Name
        {
            get
            {
                return pOrg;
            }
        }
        private string GetNetBiosAddress(ADNavigator adn)
        {
            return adn.Name;
        }
        private string GetTCPIPAddress(ADNavigator adn)
        {
            PropertyValueCollection networkAddresses = adn.GetPropertyValues("networkAddress");
            foreach (object obj in networkAddresses)
            {
                // Each networkAddress value is cast to string, so a value of any other type
                // throws.
                string s = (string)obj;
                if (s.StartsWith(@"ncacn_ip_tcp:"))
                {
                    // Returns the text after the ncacn_ip_tcp: prefix of the first value that has
                    // it.
                    return s.Substring(@"ncacn_ip_tcp:".Length);
                }
            }
            TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl,
                                           ToString() + ": Unable to resolve tcpip address of " + adn.Name);

            return null;
        }

    }
}
