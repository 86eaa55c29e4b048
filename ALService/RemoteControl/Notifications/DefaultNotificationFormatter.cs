/*
 * Builds plain-text lockout notification emails. The subject comes from the account's full name.
 * The body lists account name, workstation and lockout time, then optionally a web-details section
 * and a remote-unlock section, each after a blank line. The protected virtual pieces are the
 * points that TemplateNotificationFormatter overrides.
 */
using System;
using ALService.RemoteControl.Notifications;
using ALService.Entities.ALInfos;
using System.Globalization;

namespace ALService.RemoteControl.Notifications
{
	class DefaultNotificationFormatter : INotificationFormatter
	{
		protected string GetLockoutTime(ALObjData objData)
		{
			// A missing lockout time prints as "-". Otherwise the value is shown in local time in
			// the current culture's format.
			if (objData.LockoutTime != null)
				return objData.LockoutTime.Value.ToLocalTime().ToString(CultureInfo.CurrentCulture.DateTimeFormat);
			else
				return "-";
		}

		protected virtual string GetAccountInformation(ALObj alObj)
		{
			var objData = alObj.GetAsData();

			var fullName = objData.FullName;

			// {0} is the line break, so the result is three lines.
			return string.Format("Account Name: {1}{0}Workstation: {2}{0}Time: {3}",
				Environment.NewLine,
				fullName,
				objData.Workstation,
				GetLockoutTime(objData));
		}

		public string GetNotificationBody(ALObj alobj, NotificationsSettings notificationSettings)
		{
			var body = GetAccountInformation(alobj);

			// The link section is added only when the flag is set and an address is present.
			if (notificationSettings.IncludeWebAddress && !string.IsNullOrEmpty(notificationSettings.WebAddress))
			{
				var link = notificationSettings.GenerateDetailsLink(alobj.Sid.Value);
				body = body + Environment.NewLine + Environment.NewLine + GetWebDetailsText(alobj, link);
			}

			var remoteControlSettings = SettingsManager.Instance.GetRemoteControlSettings();

			// The unlock section depends on the remote control settings existing and being
			// enabled.
			if (remoteControlSettings != null && remoteControlSettings.IsEnabled)
				body = body + Environment.NewLine + Environment.NewLine + GetRemoteUnlockText(alobj);

			return body;
		}

		public virtual string GetNotificationSubject(ALObj alobj)
		{
			var fullName = alobj.FullName;

			return string.Format("Account Locked Out: {0}", fullName);
		}

		protected virtual string GetWebDetailsText(ALObj alobj, string webLink)
		{
			return Properties.Resources.WebConsoleNotificationText + Environment.NewLine + webLink;
		}

		protected virtual string GetRemoteUnlockText(ALObj alobj)
		{
			return RemoteControlStrings.UnlockDescription;
		}
	}
}
