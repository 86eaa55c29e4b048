using System;
using Microsoft.Win32;
using EllaVanLib;

namespace ALService.Infrastructure.OldALEUpdater
{
    /// <summary>
    /// Converts an old-format licence stored in the product registry key into the current format,
    /// then deletes the old values.
    /// </summary>
    class LicenseReplacer
    {
        public const string ProductRegName = "Account Lockout Examiner";
        public const string ProductCode = "ALE";
        public const string ProductName = "EllaVan Account Lockout Examiner";
        private LicenseHelper licenseHelper;
        private string LHGenerateLicenseCode(string name, string count, string product, string time, string sptime)
        {
            return licenseHelper.GenerateLicenseCode2(name, count, product, time, sptime);
        }
        private RegistryKey GetKey()
        {
            var shortProductName = DB_Utils.GetShortProductName(ProductName);
            RegistryKey reg = DB_Utils.GetOrCreateWorkedRegistryKey(shortProductName, "", Registry.LocalMachine);
            return reg;
        }

        private void SaveCode(string name, int count, string code)
        {
            licenseHelper.SaveLicenseCode("", name, count.ToString(), code);
        }
        private readonly OldLicenseGenerator oldLicenseGenerator = new OldLicenseGenerator();

        public LicenseReplacer()
        {
            CreateEllavanLibObjects();
        }

        private void CreateEllavanLibObjects()
        {
            var ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            licenseHelper = new LicenseHelper(ProductRegName, ProductName, new[] { ProductCode }, false, true, ver.Major, ver.Minor);
        }

		private bool OldLicenseExist()
		{
			RegistryKey regKey = GetKey();

            if (regKey != null)
            {
                object regCode = regKey.GetValue("regcode", null);
                object regName = regKey.GetValue("regname", null);
                object regCount = regKey.GetValue("regnum", null);

                // regnum must be a DWORD, read as int; a value of any other type counts as no old
                // licence.
                if (regCode == null || regName == null || regCount == null || !(regCount is int))
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.Updating, "Some key is null");
                    return false;
                }
                // Old codes are exactly 34 characters.
                if ((regCode as String).Length == 34)
                {    								
					return true;
				}
                TraceLog.Instance.TraceInformation(TraceSubsystem.Updating, "Wrong length");
            }
            else
            {
                TraceLog.Instance.TraceInformation(TraceSubsystem.Updating, "RK = null");
            }

		    return false;
		}

		private LicenseInfo LoadInfo()
		{
			RegistryKey regKey = GetKey();
			var regCode = (string) regKey.GetValue("regcode", "");
			var regName = (string) regKey.GetValue("regname", "");
			var regCount = (int) regKey.GetValue("regnum", 0);

			DateTime expDate = oldLicenseGenerator.GetExpDate(regCode);
			DateTime supExpDate = oldLicenseGenerator.GetSupportExpDate(regCode);
		    return new LicenseInfo(regName, "ALEADV", regCount, regCode, expDate, supExpDate);
		}

		public void ReplaceLicense()
		{
			if (!OldLicenseExist())
			{
				TraceLog.Instance.TraceInformation(TraceSubsystem.Updating, "Old license is not exist");
				return;
			}
			LicenseInfo info = LoadInfo();
			string oldLicense = oldLicenseGenerator.GenerateLicense(info.Name, info.Product, info.Count, "", info.ExpDate, info.SupportExpDate);
			// The stored code must match one regenerated from its own fields, so only a consistent
			// old licence is migrated.
			if (oldLicense != info.Code)
			{
				TraceLog.Instance.TraceInformation(TraceSubsystem.Updating, "oldLicense = {0}, code = {1}", oldLicense, info.Code);
				return; 
			}

			// Dates are stored as MMddyy, e.g. 31 Mar 2025 becomes "033125".
			string code = GenerateNewLicense(info.Name, info.Count, info.ExpDate, info.SupportExpDate);
			SaveCode(info.Name, info.Count, code);

			// Old values are removed only after the new code has been saved.
			RemoveOldLicense();
		}

		private void RemoveOldLicense()
		{
			RegistryKey reg = GetKey();
			reg.DeleteValue("regcode");
			reg.DeleteValue("regnum");
			reg.DeleteValue("regname");
		}

		private string GenerateNewLicense(string name, int count, DateTime expDate, DateTime supExpDate)
		{
			string time = expDate.ToString("MMddyy");
			string sptime = supExpDate.ToString("MMddyy");
			return LHGenerateLicenseCode(name, count.ToString(), ProductCode, time, sptime);
		}
	}
}
