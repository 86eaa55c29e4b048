using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Web.Security;
using ALService.Infrastructure;
using ALService.License;
using ALService.Security.RoleCheckers;

namespace ALService.Security
{
	/// <summary>
	/// Provides a management interface for the role data for the ALService archive membership data source.
	/// </summary>
	public class ALRoleProvider : RoleProvider
	{
		#region Private

		private const string obsoleteMessage = "Not supported";

		/// <summary>
		/// List of checkers
		/// </summary>
		private readonly List<IRoleChecker> checkers;

		/// <summary>
		/// Resolves each user name to its SID and pairs it with every known role. Roles not listed
		/// by GetAllRoles are skipped silently. Any failure, such as an unresolvable account, is
		/// logged and ends the whole batch, so entries already passed to the action stay applied.
		/// </summary>
		private void InitAndIter(string[] usernames, string[] roleNames, Action<SecurityEntity> action)
		{
			try
			{
				// The list is built in full before any action runs, so a name that fails to
				// translate stops the batch before any entity is changed.
				roleNames.Where(RoleExists).SelectMany(
					role => usernames.Select(x => new NTAccount(x).Translate(typeof(SecurityIdentifier))).Cast<SecurityIdentifier>()
						.Select(x => x.Value).Select(sid => new SecurityEntity
															{
																Sid = sid,
																Role = role
															})).ToList().
					ForEach(action);
			}
			catch (Exception ex)
			{
				TraceLog.Instance.TraceError(TraceSubsystem.Security, ex);
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Construktor
		/// </summary>
		public ALRoleProvider(bool useSecurityContext)
		{
			// Order matters: Any() in IsUserInRole stops at the first checker that accepts, so
			// cheaper or broader checks placed earlier win.
			checkers = new List<IRoleChecker> {new OnEqualChecker(), new EveryoneUserChecker()};
			if (useSecurityContext)
			{
				// The security context checker is added only when requested; the parameterless
				// constructor always requests it.
				checkers.Add(new SecurityContextChecker());
			}

			checkers.Add(new GroupChecker());
			checkers.Add(new OnAdminChecker());
			checkers.Add(new RecGroupChecker());
		}

		/// <summary>
		/// Construktor
		/// </summary>
		public ALRoleProvider() : this(true)
		{
		}

		#endregion

		#region Property AddUsersToRoles

		/// <summary>
		/// Добавляет пользователя к роли
		/// </summary>
		public override void AddUsersToRoles(string[] usernames, string[] roleNames)
		{
			// Entities with a role name outside GetAllRoles are dropped silently rather than
			// rejected.
			InitAndIter(usernames, roleNames, x => SettingsManager.Instance.AddSecurityEntity(x));
		}

		#endregion

		#region Property ApplicationName

		public override string ApplicationName { get; set; }

		#endregion

		#region Property CreateRole

		public override void CreateRole(string roleName)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Property DeleteRole

		public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Property FindUsersInRole

		public override string[] FindUsersInRole(string roleName, string usernameToMatch)
		{
			// usernameToMatch is treated as a regular expression pattern, not a literal, and it
			// matches anywhere in the name unless it is anchored.
			return GetUsersInRole(roleName).Where(x => Regex.IsMatch(x, usernameToMatch)).ToArray();
		}

		#endregion

		#region Property GetAllRoles

		/// <summary>
		/// Get all roles
		/// </summary>
		public override string[] GetAllRoles()
		{
			// The fixed role set. RoleExists and InitAndIter accept only these two names, compared
			// case-sensitively.
			return new[] {"Administrators", "HelpDeskOperators"};
		}

		#endregion

		#region Property GetRolesForUser

		/// <summary>
		/// Return array of roles by username
		/// </summary>
		public override string[] GetRolesForUser(string username)
		{
			// The user name is compared without case, by lowercasing both sides with the current
			// culture.
			return
				SettingsManager.Instance.GetSecurityEntities().Where(x => x.FullName.ToLower().Equals(username.ToLower())).Select(
					x => x.Role).ToArray();
		}

		#endregion
     
		#region Property GetUsersInRole

		public override string[] GetUsersInRole(string roleName)
		{
			return SettingsManager.Instance.GetSecurityEntities(roleName).Select(x => x.FullName).ToArray();
		}

		#endregion

		#region Property IsUserInRole

		/// <summary>
		/// Method checks, if the user is in the role.
		/// </summary>
		public override bool IsUserInRole(string username, string roleName)
		{
			try
			{
				var records = SettingsManager.Instance.GetSecurityEntities(roleName);

				var user = new SecurityEntity(username, roleName);
				// Each user that passes the check is recorded with the license manager, so role
				// checks also count licensed users.
				var result = checkers.Any(x => x.UserIsInRole(user, records));

				if (result)
				{
					LicenseManager.Instance.AddUser(user.Sid);
				}

				return result;
			}
            catch(Exception ex)
            {
                // Any error, including a name that cannot be resolved, counts as "not in role"
                // instead of being thrown.
                TraceLog.Instance.TraceError(TraceSubsystem.Security, ex);
                return false;
            }
		}

		#endregion

		#region Property RemoveUsersFromRoles

		/// <summary>
		/// Удаляет пользователя из роли
		/// </summary>
		public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
		{
			InitAndIter(usernames, roleNames, x => SettingsManager.Instance.RemoveSecurityEntity(x));
		}

		#endregion

		#region Property RoleExists

		/// <summary>
		/// Проверка, является ли строка ролью.
		/// </summary>
		public override bool RoleExists(string roleName)
		{
			// Ordinal, case-sensitive match, so "administrators" is not treated as a role.
			return GetAllRoles().Any(x => x.Equals(roleName));
		}

		#endregion
	}
}
