/*
 * Finds mapped network drives in every user profile on a remote computer and reports those mapped
 * with the examined user's account or with an unreadable user name. The registry path lists
 * profiles under ProfileList, loads each profile's ntuser.dat into HKEY_USERS under its SID, and
 * reads each hive's Network subkey. If a whole step fails, wmiNeeded is set, the later registry
 * steps return early, and a WMI pass over HKEY_USERS replaces them. Hives whose Network key could
 * not be read are retried over WMI when the registry path succeeded. The chained steps each
 * consume the lists the previous one filled, so their order matters.
 */
using ALService;
using ALService.Examination.Helpers;
using ALService.Examination.Results;
using ALService.Infrastructure;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace DrivesInvestigator
{
    public class DriveInvestigationResult : InvestigationResult
    {
        /// <summary>
        /// Pairs a profile SID with the expanded path of its hive file. It is compared by
        /// reference, which works because failLoadedProfiles holds the same instances as profiles.
        /// </summary>
        private class Profile
        {
            public string Sid { get; set; }
            public string ProfilePath { get; set; }
            public Profile(string sid, string profilepath)
            {
                Sid = sid;
                ProfilePath = profilepath;
            }
        }

        List<Profile> profiles = new List<Profile>();
        List<Profile> failLoadedProfiles = new List<Profile>();
        List<IRegistryKey> userKeys = new List<IRegistryKey>();
        List<Drive> drives = new List<Drive>();

        /// <summary>
        /// Names of user keys whose Network subkey failed to read in OpenDrives; the set keeps each
        /// name once, so each hive is retried once by CheckWMIOnFailedSids.
        /// </summary>
        HashSet<string> failLoadedDriveSid = new HashSet<string>();
        /// <summary>
        /// Once true, the registry-API steps are skipped and WMILoadDrivesFromRegistry does the
        /// whole search instead.
        /// </summary>
        private bool wmiNeeded = false;

        private Profile ReadProfilePath(IRegistryKey key, string subKeyName)
        {
            try
            {
                var profileKey = key.OpenSubKey(subKeyName);
                // Appends the hive file name to ProfileImagePath and expands variables in it with
                // this process's environment, not the remote computer's.
                return new Profile(subKeyName, System.Environment.ExpandEnvironmentVariables(profileKey.GetValue("ProfileImagePath") + "\\ntuser.dat"));
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                // A profile without a readable path is reported as a child error and yields null,
                // which LoadProfilePaths filters out.
                DoChildAction(() => { throw ex; }, Strings.PathNull, FailType.Error, true, false);
            }
            return null;
        }

        private void ReportFinding(string finding)
        {
            DoChildAction(finding, FailType.BrokenAgent, true, true);
        }

        private string FormatLoadError(string key)
        {
            try
            {
                // For a key that resolves, the result looks like "DOMAIN\\User (S-1-5-...)"; a key
                // that is not a SID or does not resolve is returned unchanged.
                string accountName = new SecurityIdentifier(key).Translate(typeof(NTAccount)).Value;
                return string.Format("{0} ({1})", accountName, key);
            }
            catch 
            { }
            return key;
        }

        private void LoadProfile(WinAPIRegistryKey userkey, Profile profile)
        {
            try
            {
                userkey.LoadKey(profile.Sid, profile.ProfilePath);
            }
            catch (Exception ex)
            {
                failLoadedProfiles.Add(profile);
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                DoChildAction(() => { throw ex; }, string.Format(Strings.LoadProfileError, profile.Sid, FailType.Error), FailType.BrokenAgent, true, false);
            }
        }

        public DriveInvestigationResult LoadProfilePaths()
        {
            try
            {
                profiles.Clear();
                var localmachineKey = WinAPIRegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, ComputerName);
                string lmpath = "Software\\Microsoft\\Windows NT\\CurrentVersion\\Profilelist";
                IRegistryKey profilesKey = localmachineKey.OpenSubKey(lmpath);
                profiles.AddRange(profilesKey.GetSubKeyNames().Select(x =>
                {
                    return ReadProfilePath(profilesKey, x);
                }).Where(x => x != null));
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                // Any failure to open or list ProfileList switches the whole investigation to WMI.
                wmiNeeded = true;
            }
            return this;
        }

        public DriveInvestigationResult LoadUserKeysToRegistry()
        {
            if (wmiNeeded)
            {
                return this;
            }
            try
            {
                userKeys.Clear();
                var hkusers = WinAPIRegistryKey.OpenRemoteBaseKey(RegistryHive.Users, ComputerName);
                // Every profile is loaded before any hive is opened, so all failed loads are known
                // when RemoveAll runs.
                profiles.ForEach(x => LoadProfile(hkusers, x));
                profiles.RemoveAll(x => failLoadedProfiles.Contains(x));
                // Only hives with a Network subkey, matched case-insensitively, are kept, so users
                // without mapped drives never reach OpenDrives.
                userKeys.AddRange(profiles.Select(x => hkusers.OpenSubKey(x.Sid))
                    .Where(x => !string.IsNullOrEmpty(x.GetSubKeyNames().FirstOrDefault(s => string.Compare(s, "Network", true) == 0))));
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                wmiNeeded = true;
            }
            return this;
        }

        public DriveInvestigationResult LoadDrivesFromRegistry()
        {
            if (wmiNeeded)
            {
                return this;
            }
            try
            {
                // OpenDrives returns a lazy sequence. An error while opening a single drive's
                // subkey is therefore raised inside this AddRange, lands in this catch and
                // switches to WMI.
                drives.AddRange(userKeys.SelectMany(k => OpenDrives(k)));
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                wmiNeeded = true;
            }
            return this;
        }

        public DriveInvestigationResult WMILoadDrivesFromRegistry()
        {
            // Runs only when the registry-API path failed. It reads every subkey of HKEY_USERS
            // over WMI rather than the loaded profile list, and skips keys that fail to open.
            if (wmiNeeded)
            {
                List<IRegistryKey> keys;
                try
                {
                    var hkusers = WMIRegistryKey.OpenRemoteBaseKey(RegistryHive.Users, ComputerName);
                    string[] keynames = hkusers.GetSubKeyNames();
                    keys = new List<IRegistryKey>();
                    foreach (string sid in keynames)
                    {
                        try
                        {
                            keys.Add(hkusers.OpenSubKey(sid));
                        }
                        catch (Exception ex)
                        {
                            TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                        }
                    }
                    drives.AddRange(keys.SelectMany(k => OpenDrives(k)));
                }
                catch (Exception ex)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                    DoChildAction(() => { throw ex; }, string.Format(Strings.UsersRegistry, ComputerName), FailType.BrokenAgent, true, false);
                }
            }
            return this;
        }

        public DriveInvestigationResult CheckWMIOnFailedSids()
        {
            // Runs only when the registry-API path succeeded and retries each recorded hive over
            // WMI; errors here are only logged.
            if (!wmiNeeded)
            {
                try
                {
                    var hkusers = WMIRegistryKey.OpenRemoteBaseKey(RegistryHive.Users, ComputerName);
                    foreach (string failkey in failLoadedDriveSid)
                    {
                        try
                        {
                            drives.AddRange(OpenDrives(hkusers.OpenSubKey(failkey)));
                        }
                        catch (Exception ex)
                        {
                            TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                }
            }
            return this;
        }

        private IEnumerable<Drive> OpenDrives(IRegistryKey key)
        {
            try
            {
                // A key without a Network subkey yields an empty list; each drive's owner is the
                // name of the user key it was found under.
                if (key.GetSubKeyNames().Any(x => string.Compare(x, "Network", true) == 0))
                {
                    var networkKey = key.OpenSubKey("Network");
                    return networkKey.GetSubKeyNames().Select(x => new Drive(networkKey.OpenSubKey(x), key.Name));
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                // Recording the key name lets CheckWMIOnFailedSids retry it. This only covers
                // errors raised before the lazy Select is returned.
                failLoadedDriveSid.Add(key.Name);
            }
            return new List<Drive>();
        }

        public DriveInvestigationResult Examine()
        {
            // A drive is reported when its stored account resolves to the examined SID, or when
            // its user name could not be read.
            var drivesYouShouldFeelBad = drives.Where(x => x.IsSameUser(SID) || x.UserNameError);

            // ToList forces the deferred filter, so the account lookups in IsSameUser run here,
            // once per drive, before any finding is reported.
            drivesYouShouldFeelBad.Select(x => x.GetExamineString()).ToList().ForEach(ReportFinding);
            return this;
        }

        public DriveInvestigationResult FinishRegistryInvestigation()
        {
            // StopExecution is called only when the registry-API path was used throughout.
            if (!wmiNeeded)
            {
                StopExecution();
            }
            return this;
        }
    }
}
