/*
 * Implements ISecuritySettings by passing security entity reads, additions and removals to the
 * SettingsManager singleton, and turns an LDAP path into a SID string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALService.Contracts;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;

namespace ALService.Security
{
	public class SecuritySettings : ISecuritySettings
	{
		private static readonly Object csObj = new Object();

		public SecurityEntity[] GetEntities()
		{
			return SettingsManager.Instance.GetSecurityEntities().ToArray();
		}

		public SecurityEntity[] GetEntities(String role)
		{
			return SettingsManager.Instance.GetSecurityEntities(role).ToArray();
		}

		public void AddEntity(SecurityEntity entity)
		{
			SettingsManager.Instance.AddSecurityEntity(entity);
		}

		public void RemoveEntity(SecurityEntity entity)
		{
			SettingsManager.Instance.RemoveSecurityEntity(entity);
		}

		public void ChangeSecurityEntities(IEnumerable<SecurityEntityChanging> changes)
		{
			// A static lock keeps batches from interleaving, and removals run before additions, so
			// an entity both removed and added in one batch is added last.
			lock (csObj)
			{
				changes.Where(x => x.ChangeType == CollectionChangeTypes.Remove).Select(x => x.Entity).ToList().
					ForEach(x => SettingsManager.Instance.RemoveSecurityEntity(x));
				changes.Where(x => x.ChangeType == CollectionChangeTypes.Add).Select(x => x.Entity).ToList().
					ForEach(x => SettingsManager.Instance.AddSecurityEntity(x));
			}
		}

		public void CheckProgramAccess()
		{
		}

		public void CheckSettingsAccess()
		{
		}

		public string GetSidFromLdapPath(string ldapPath)
		{
			try
			{
				// Any failure is logged as a warning and answered with an empty string instead of
				// an exception.
				return ALObj.GetSidByLdapPath(ldapPath).Value;
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.Security, e);
				return String.Empty;
			}
		}
	}
}
