/*
 * Decides role membership from the Windows identity of the current WCF call. A missing context or
 * identity gives false, the built-in Administrators role always passes, and otherwise the caller
 * passes if in any role whose SID appears in records. With empty records, only administrators
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Security.Principal;

namespace ALService.Security.RoleCheckers
{
	class SecurityContextChecker : IRoleChecker
	{
		#region IRoleChecker Members

		public bool UserIsInRole(SecurityEntity user, IEnumerable<SecurityEntity> records)
		{
			try
			{
				if (OperationContext.Current == null ||
					OperationContext.Current.ServiceSecurityContext == null ||
					OperationContext.Current.ServiceSecurityContext.WindowsIdentity == null)
					return false;

				var identity = OperationContext.Current.ServiceSecurityContext.WindowsIdentity;
				var principal = new WindowsPrincipal(identity);
				if (principal.IsInRole(WindowsBuiltInRole.Administrator))
				{
					return true;
				}
				return records.Any(x => principal.IsInRole(x.CastedSid));
			}
			catch (Exception ex)
			{
				TraceLog.Instance.TraceWarning(Infrastructure.TraceSubsystem.Security, ex);
				return false;
			}
		}

		#endregion
	}
}
