/*
 * Gives the application access to the security-settings service. Each internal method forwards one
 * call through the inherited ServiceAction helper, and the CreateClient override supplies a new
 * SecuritySettingsClient built with its parameterless constructor.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ALTool.ALService;

namespace ALTool.Clients
{
    public class SecurityClient : DefaultServiceClient<SecuritySettingsClient, ISecuritySettings>
    {
        #region Public methods

        internal void CheckSettingsAccess()
        {
            ServiceAction(x => x.CheckSettingsAccess());
        }

      

        #endregion

        #region Private methods

        protected override SecuritySettingsClient CreateClient()
        {
            return new SecuritySettingsClient();
        }

        #endregion

        #region support methods


        internal void CheckProgramAccess()
        {
            ServiceAction(x => x.CheckProgramAccess());
        }

        internal List<SecurityEntity> GetEntitiesByRole(string role)
        {
            return ServiceAction(x => x.GetEntitiesByRole(role));
        }

        internal void ChangeSecurityEntities(List<SecurityEntityChanging> changes)
        {
            ServiceAction(x => x.ChangeSecurityEntities(changes));
        }

        /// <summary>
        /// Asks the service to resolve an LDAP path to a SID string; WindowModifyRole falls back on
        /// this when reading the SID from the path locally throws.
        /// </summary>
        internal string GetSidByLdapPath(string ldapPath)
        {
            return ServiceAction(x => x.GetSidFromLdapPath(ldapPath));
        }

        #endregion
    }
}
