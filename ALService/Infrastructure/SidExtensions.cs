/*
 * Extension methods that translate between Windows SIDs and account names through the Win32
 * LookupAccountSid and LookupAccountName calls, with domain-controller and fallback strategies
 * layered on top. ResolveToFullName and ResolveNameOnComputer each query one named machine (null
 * meaning the local one) with the same two-call pattern: try with small buffers, and on
 * ERROR_INSUFFICIENT_BUFFER grow them to the sizes the API reported and call again. ResolveOnAnyDC
 * walks a domain's controllers until one answers, and GetSid tries a given machine, then
 * NTAccount.Translate, then the account's own domain before giving up.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;

namespace ALService.Infrastructure
{
    public static class SidExtensions
    {
        #region dll imports
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool LookupAccountSid(
           [MarshalAs(UnmanagedType.LPTStr)]   string lpSystemName,
           [MarshalAs(UnmanagedType.LPArray)]  byte[] Sid,
           StringBuilder lpName,
           ref uint cchName,
           StringBuilder ReferencedDomainName,
           ref uint cchReferencedDomainName,
           out SID_NAME_USE peUse);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool LookupAccountName(
           string lpSystemName,
           string AccountName,
           [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
           ref uint cbSid,
           StringBuilder ReferencedDomainName,
           ref uint cchReferencedDomainName,
           out SID_NAME_USE peUse);   

        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        private const int ERROR_INSUFFICIENT_BUFFER = 122;
        #endregion

        /// <summary>
        /// Convert well-known sid to friendly name.
        /// </summary>
        /// <param name="sid"></param>
        /// <param name="domainController">Hostname for a domain controller, serner or worksttation to check sid</param>
        /// <returns></returns>
        public static string ResolveToFullName(this SecurityIdentifier sid, string domainController = null)
        {
            byte[] sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);

            // A new StringBuilder starts with a capacity of 16 characters, so longer names force
            // the retry below.
            StringBuilder name = new StringBuilder();
            uint cchName = (uint)name.Capacity;
            StringBuilder referencedDomainName = new StringBuilder();
            uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
            SID_NAME_USE sidUse;

            if (!LookupAccountSid(domainController, sidBytes, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
            {
                int err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER)
                {
                    // On this error the API has written the required lengths into cchName and
                    // cchReferencedDomainName, which size the buffers for the second attempt.
                    name.EnsureCapacity((int)cchName);
                    referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
                    if (!LookupAccountSid(domainController, sidBytes, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                else
                    throw new Win32Exception(err);
            }
            // Produces DOMAIN\name; when the API reports no domain, the result starts with a bare
            // backslash.
            return referencedDomainName + @"\" + name;
        }

        public static string ResolveOnAnyDC(this SecurityIdentifier sid, string domainFqdn)
        {
            // A null or empty FQDN means the domain the running machine belongs to.
            Domain domain = string.IsNullOrEmpty(domainFqdn) ?
                Domain.GetCurrentDomain() :
                Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, domainFqdn));

            using (domain)
            {
                var dcs =  domain.DomainControllers;
                if (dcs.Count == 0)
                    throw new System.Exception("Cannot find any domain controller");
                foreach (DomainController dc in dcs)
                {
                    // Each controller is disposed as soon as it has been tried, including the one
                    // whose result is returned.
                    using (dc)
                    {
                        try
                        {
                            return ResolveToFullName(sid, dc.Name);
                        }
                        catch (System.Exception err)
                        {
                            // A failing controller is only logged so the loop moves on; the final
                            // throw is reached only when every controller failed.
                            TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement,
                               "Failed to resolve sid by dc {0}: {1}", dc.Name, err);
                        }
                    }
                }
            }
            throw new System.Exception("Sid not resolved");
        }

        /// <summary>
        /// Get sid of the specified account on specified computer
        /// </summary>
        /// <param name="account">NTAccount</param>
        /// <param name="computer">name os the Computer (DC, Workstation or server)</param>
        /// <returns></returns>
        public static SecurityIdentifier ResolveNameOnComputer(this NTAccount account, string computer)
        {
            string[] parts = account.Value.Split('\\');
            string acc = (parts.Length == 1) ? parts[0] : parts[1];
            byte[] sidBytes = null;
            uint cchSid=0;
            StringBuilder domain = new StringBuilder();
            uint cchDomain = (uint)domain.Capacity;
            SID_NAME_USE sidUse;

            // The first call passes no SID buffer and a size of 0, so it is expected to fail with
            // ERROR_INSUFFICIENT_BUFFER and report the needed SID size in cchSid.
            if (!LookupAccountName(computer, acc, sidBytes, ref cchSid, domain, ref cchDomain, out sidUse))
            {
                int err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER)
                {
                    sidBytes = new byte[cchSid];
                    domain.EnsureCapacity((int)cchDomain);
                    if (!LookupAccountName(computer, acc, sidBytes, ref cchSid, domain, ref cchDomain, out sidUse))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                else
                    throw new Win32Exception(err);
            }
            return new SecurityIdentifier(sidBytes, 0);
        }

        public static SecurityIdentifier GetSid(this NTAccount account, string dcName = null)
        {
            // Exceptions from each stage are swallowed so the next stage runs; only the last stage
            // logs its failure.
            if (dcName != null)
                try { return account.ResolveNameOnComputer(dcName); }
                catch { }
            try
            {
                return account.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
            }
            catch { }
            string[] parts;
            string domain, fqdn;
            try
            {
                parts = account.Value.Split('\\');
                domain = parts[0];
                // The text before the backslash is treated as a NetBIOS domain name and turned
                // into an FQDN, which is then used as the computer to query.
                fqdn = NTAccountHelper.GetFQDNFromNetbios(domain);
                TraceLog.Instance.TraceInformation("accValue = {0}, domain = {1}, fqdn = {2}", 
                    account.Value, domain, fqdn);
                return account.ResolveNameOnComputer(fqdn);
            }
            catch (Exception err)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.AccountManagement, err.ToString());
            }
            // Reached only after every stage failed; the message shows an empty target when no
            // dcName was given.
            throw new System.Exception(string.Format(
               "Cannot translate NTAccount {0} to SID on '{1}'", account.Value, dcName??""));
        }

    }
}
