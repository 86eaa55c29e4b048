/*
 * Holds one mapped network drive found in a user's registry hive: its drive name, the stored user
 * name and remote path, and the SID string of the hive's owner. The investigation result builds it
 * from a registry key, asks whether its stored account matches the examined SID, and asks it for
 * the text of a finding.
 */
using System;
using System.Security.Principal;

namespace DrivesInvestigator
{
    internal class Drive
    {
        public string UserName { get; set; }
        public string RemotePath { get; set; }
        public string DriveName { get; set; }
        public string Owner { get; set; }
        /// <summary>
        /// Translates the owner SID string to an account name; if the string is not a valid SID or
        /// cannot be resolved, the warning is logged and the raw SID string is shown instead.
        /// </summary>
        public string OwnerName
        {
            get
            {
                try
                {
                    return new SecurityIdentifier(Owner).Translate(typeof(NTAccount)).Value;
                }
                catch (Exception ex)
                {
                    ALService.TraceLog.Instance.TraceWarning(ALService.Infrastructure.TraceSubsystem.Examination, ex);
                    return Owner;
                }
            }
        }

        /// <summary>
        /// Set when the UserName value is missing, empty or unreadable; such drives always fail
        /// IsSameUser but are still reported, with the error format.
        /// </summary>
        public bool UserNameError { get; set; }

        public Drive(ALService.Examination.Helpers.IRegistryKey key, string owner)
        {
            DriveName = key.Name;
            Owner = owner;
            try
            {
                UserName = key.GetValue("UserName");
                if (string.IsNullOrEmpty(UserName))
                {
                    UserNameError = true;
                }
            }
            catch
            {
                UserNameError = true;
            }
            try
            {
                RemotePath = key.GetValue("RemotePath");
            }
            catch
            {
                DriveName = "<unknown>";
            }
        }

        public Drive(String remotePath, String username, string owner)
        {
            this.RemotePath = remotePath;
            this.UserName = username;
            this.Owner = owner;
        }

        public bool IsSameUser(string sid)
        {
            if (UserNameError)
            {
                return false;
            }
            try
            {
                // Resolves the stored account name to its SID and tests ordinal string equality
                // with the given SID string, so the caller must pass the SID in its standard
                // string form.
                if (new NTAccount(UserName).Translate(typeof(SecurityIdentifier)).Value.Equals(sid))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ALService.TraceLog.Instance.TraceWarning(ALService.Infrastructure.TraceSubsystem.Examination, ex);
                return false;
            }
            return false;
        }

        public string GetExamineString()
        {
            // Both formats receive the drive name as {0} and the owner account as {1}.
            string stringFormat = UserNameError ? Strings.InfError : Strings.FoundDrive;
            return string.Format(stringFormat, DriveName, OwnerName);
        }
    }
}
