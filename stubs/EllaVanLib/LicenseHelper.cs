// Stand-in for the maker's licence helper (EllaVanLib.LicenseHelper), which cannot be had.
// It runs the trial only: the trial starts at the first run and lasts m_TrialDays, its start kept
// in the registry under HKLM. It has no key: an entered code is stored but never accepted, and no
// code is generated.
using System;
using System.Globalization;
using Microsoft.Win32;

namespace EllaVanLib
{
    public class LicenseHelper
    {
        public static int m_TrialDays = 30;

        public string licenseName = string.Empty;
        public string licenseCount = string.Empty;
        public string licenseCode = string.Empty;
        public bool bIsSupportExpire;

        private readonly string regName;

        public LicenseHelper(string regName, string productName, string[] productCodes, bool unused1, bool unused2, int major, int minor)
        {
            this.regName = regName;
            using (RegistryKey key = OpenKey())
            {
                licenseName = Convert.ToString(key.GetValue("regname", string.Empty));
                licenseCount = Convert.ToString(key.GetValue("regcount", string.Empty));
                licenseCode = Convert.ToString(key.GetValue("regcode", string.Empty));
            }
        }

        private RegistryKey OpenKey()
        {
            return DB_Utils.GetOrCreateWorkedRegistryKey(regName, Registry.LocalMachine);
        }

        private DateTime TrialStart()
        {
            using (RegistryKey key = OpenKey())
            {
                var stored = key.GetValue("TrialStart") as string;
                DateTime start;
                if (stored != null && DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out start))
                    return start;
                start = DateTime.UtcNow;
                key.SetValue("TrialStart", start.ToString("o", CultureInfo.InvariantCulture));
                return start;
            }
        }

        public int GetDaysLeft()
        {
            return Math.Min(m_TrialDays, Math.Max(0, m_TrialDays - (int)(DateTime.UtcNow - TrialStart()).TotalDays));
        }

        /// <summary>No code is accepted, so the product is always in evaluation.</summary>
        public bool IsEval()
        {
            return true;
        }

        public bool CheckLicense()
        {
            return GetDaysLeft() > 0;
        }

        public void SaveLicenseCode(string product, string name, string count, string code)
        {
            using (RegistryKey key = OpenKey())
            {
                key.SetValue("regname", name ?? string.Empty);
                key.SetValue("regcount", count ?? string.Empty);
                key.SetValue("regcode", code ?? string.Empty);
            }
            licenseName = name;
            licenseCount = count;
            licenseCode = code;
        }

        /// <summary>There is no key to make a code with.</summary>
        public string GenerateLicenseCode2(string name, string count, string product, string time, string supportTime)
        {
            return null;
        }
    }
}
