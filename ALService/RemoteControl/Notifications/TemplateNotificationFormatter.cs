/*
 * Replaces the default notification parts with text from notification_template.txt in the service
 * directory. Each part sits between @NAME_BEGIN and @NAME_END markers, for BODY, SUBJECT, WEB and
 * REMOTE_CONTROL. The file is read again for every part, and any part whose file or section is
 * missing, or that throws, falls back to the base formatter's text. In a part, %NTAccount%,
 * %WorkStation% and %LockoutTime% come from the account data, %AD.name% from the account's
 * directory property, and %Link% is replaced only in WEB.
 */
using System;
using System.IO;
using ALService.Entities.ALInfos;
using ALService.Infrastructure;
using System.Text.RegularExpressions;
using ALService.EventWatch;

namespace ALService.RemoteControl.Notifications
{
	class TemplateNotificationFormatter : DefaultNotificationFormatter
	{
		private const string sectionRegex = "@{0}_BEGIN[\\r\\n]*(?<part>.*)[\\r\\n]*@{0}_END";
		/// <summary>
		/// A dot is not a word character, so %AD.x% and similar tokens are left for the later AD
		/// pass.
		/// </summary>
		private const string simpleVarRegex = "%(?<keyword>\\w+)%";
		private const string linkVarRegex = "%Link%";
		private const string adPropertyRegex = "%AD\\.(?<keyword>[\\w-.]+)%";
		private const string fileName = "notification_template.txt";

		/// <summary>
		/// Any exception, including a failed file read or a failing substitution, is logged and
		/// answered with the default text.
		/// </summary>
		private string ApplyFileTemplateForPart(ALObj alObj, string partName, Func<string> defaultAction)
		{
			try
			{
				string partText;

				if (!File.Exists(FileName) ||
					!TryGetTemplatePart(partName, out partText))
				{
					TraceLog.Instance.TraceWarning(TraceSubsystem.EmailNotifications,
						"Template for {0} not found, using default template",partName);
					return defaultAction();
				}
				return ParseTemplate(partText, alObj);
			}
			catch (Exception ex)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.EmailNotifications,
						"Template for {0} parsing error, using default template. Exception: {1}", partName, ex);
				return defaultAction();
			}
		}

		private bool TryGetTemplatePart(string partName,out string partText)
		{
			partText = null;
			var template = File.ReadAllText(FileName);
			var sectionMatchRegex = string.Format(sectionRegex, partName);
			var match=Regex.Match(template,sectionMatchRegex,RegexOptions.Singleline);
			if (!match.Success)
				return false;
			partText = match.Groups["part"].Value;
			return true;
		}

		private string ParseTemplate(string text, ALObj alObj)
		{
			var objData = alObj.GetAsData();
            // Simple variables are replaced first, then AD properties.
            text = Regex.Replace(text, simpleVarRegex, m => ReplaceVariables(m, objData));
			text = Regex.Replace(text, adPropertyRegex, m => ReplaceADProperties(m, alObj));
			return text;
		}
		private string ReplaceVariables(Match match, ALObjData objData)
		{
			Func<string, bool> isVar = (string var) => var.Equals(match.Groups["keyword"].Value, StringComparison.InvariantCultureIgnoreCase);
			if (isVar("NTAccount"))
				return objData.FullName;
			if (isVar("WorkStation"))
				return objData.Workstation;
			if (isVar("LockoutTime"))
				return GetLockoutTime(objData);
			// Unknown keywords are kept as written, which lets %Link% survive until
			// GetWebDetailsText.
			return match.Value;
		}

		private string ReplaceLink(Match match, string link)
		{
			return link;
		}

		private string ReplaceADProperties(Match match, ALObj alObj)
		{
	        try
	        {
				object value = alObj.GetADProperty(match.Groups["keyword"].Value);
		        // A null property value becomes an empty string, and so does an exception, after
		        // it is logged.
		        return value == null ? "" : value.ToString();
	        }
	        catch (Exception ex)
	        {
				TraceLog.Instance.TraceWarning(TraceSubsystem.EmailNotifications,
						"Getting property exception... {0}", ex.ToString());
	        }
            return "";
		}

		private string FileName
		{
			get
			{
				return Path.Combine(ProgramInfo.ServiceDirectoryPath, fileName);
			}
		}

		private string MakeSingleLine(string text)
		{
			// Keeps the subject on one line. Environment.NewLine becomes a space and stray CR or
			// LF characters are removed.
			return text.Replace(Environment.NewLine, " ").Replace("\r", "").Replace("\n", "");
		}
		
		#region Base class implementation
		protected override string GetAccountInformation(ALObj alObj)
		{
			return ApplyFileTemplateForPart(alObj, "BODY", () => base.GetAccountInformation(alObj));
		}

		public override string GetNotificationSubject(ALObj alobj)
		{
			var subject = ApplyFileTemplateForPart(alobj, "SUBJECT", () => base.GetNotificationSubject(alobj));
			return MakeSingleLine(subject);
		}

		protected override string GetRemoteUnlockText(ALObj alobj)
		{
			return ApplyFileTemplateForPart(alobj, "REMOTE_CONTROL", () => base.GetRemoteUnlockText(alobj));
		}

		protected override string GetWebDetailsText(ALObj alobj, string webLink)
		{
			var rawText = ApplyFileTemplateForPart(alobj, "WEB", () => base.GetWebDetailsText(alobj, webLink));
			// The link is returned through a MatchEvaluator, so a "$" in it is inserted literally
			// rather than read as a substitution.
			return Regex.Replace(rawText, linkVarRegex, m => ReplaceLink(m, webLink));
		}
		#endregion //Base class implementation
	}
}
