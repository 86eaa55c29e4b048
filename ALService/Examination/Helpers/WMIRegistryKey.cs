/*
 * Reads a remote machine's registry through the WMI StdRegProv class, behind the same IRegistryKey
 * interface. OpenRemoteBaseKey connects once and returns a key at the hive root with an empty
 * path. OpenSubKey makes child keys that share that ManagementClass and only extend the path, so
 * no call goes to the machine until a read. Each read packs the hive number and path into the
 * provider method's parameters and invokes it. A nonzero ReturnValue becomes an exception.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;

namespace ALService.Examination.Helpers
{
    //https://mcpmag.com/articles/2016/04/27/get-registry-information-from-net.aspx
    public class WMIRegistryKey : IRegistryKey
    {
        public static IRegistryKey OpenRemoteBaseKey(RegistryHive registryHive, string computerName)
        {
            ConnectionOptions options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            options.Authentication = AuthenticationLevel.Default;
            options.EnablePrivileges = true;
            ManagementScope mgmtScope = new ManagementScope();
            // For example, a computerName of "srv01" gives \\srv01\root\DEFAULT:StdRegProv.
            mgmtScope.Path = new ManagementPath(string.Format(@"\\{0}\root\DEFAULT:StdRegProv", computerName));
            // Connecting here makes connection and access failures throw from this factory rather
            // than from the first read.
            mgmtScope.Connect();
            ManagementClass classInstance = new ManagementClass(mgmtScope, new ManagementPath("DEFAULT:StdRegProv"), new ObjectGetOptions());
            return new WMIRegistryKey(registryHive, "", classInstance);
        }
        /// <summary>
        /// Shared by every key derived from one base key through OpenSubKey.
        /// </summary>
        private ManagementClass classInstance;
        public IRegistryKey OpenSubKey(string subKeyName)
        {
            // Paths get no leading backslash: from the root "" opening "Software" gives
            // "Software", then "Microsoft" gives "Software\Microsoft".
            return new WMIRegistryKey(Hive, string.IsNullOrEmpty(Path) ? subKeyName : Path + @"\" + subKeyName, classInstance);
        }
        public string GetValue(string valueName)
        {
            ManagementBaseObject inParams = classInstance.GetMethodParameters("GetStringValue");
            // RegistryHive values are the predefined HKEY handle numbers that hDefKey expects; the
            // unchecked cast turns LocalMachine into 0x80000002.
            inParams["hDefKey"] = (uint)Hive;
            inParams["sSubKeyName"] = Path;
            inParams["sValueName"] = valueName;
            ManagementBaseObject outParams = classInstance.InvokeMethod("GetStringValue", inParams, null);
            // Zero means success; any other value is passed on as a Win32 error code.
            uint result = (uint)outParams["ReturnValue"];
            if (result != 0)
            {
                throw ALService.GetExceptionForWin32Error((int)result);
            }
            return (string)outParams["sValue"];
        }

        public string[] GetSubKeyNames()
        {
            ManagementBaseObject inParams = classInstance.GetMethodParameters("EnumKey");
            inParams["hDefKey"] = (uint)Hive;
            inParams["sSubKeyName"] = Path;
            ManagementBaseObject outParams = classInstance.InvokeMethod("EnumKey", inParams, null);
            uint result = (uint)outParams["ReturnValue"];
            if (result != 0)
            {
                throw ALService.GetExceptionForWin32Error((int)result);
            }
            string[] names = (string[])outParams["sNames"];
            // The provider leaves sNames null for a key with no subkeys, so an empty array is
            // returned instead.
            return names??new string[0];
        }

        public string[] GetValueNames()
        {
            ManagementBaseObject inParams = classInstance.GetMethodParameters("EnumValues");
            inParams["hDefKey"] = (uint)Hive;
            inParams["sSubKeyName"] = Path;
            ManagementBaseObject outParams = classInstance.InvokeMethod("EnumValues", inParams, null);
            uint result = (uint)outParams["ReturnValue"];
            if (result != 0)
            {
                throw ALService.GetExceptionForWin32Error((int)result);
            }
            var names = outParams["sNames"];
            // Same null-to-empty rule as GetSubKeyNames, applied to value names.
            return (names != null)? (string[])names:new string[0];
        }
        public string Name
        {
            get
            {
                // Takes the last non-empty segment, so "Software\Microsoft\" gives "Microsoft".
                // The root key's empty path gives null.
                var parts = Path.Split('\\');
                return parts.LastOrDefault(x => !string.IsNullOrEmpty(x));
            }
        }
        public RegistryHive Hive { get; private set; }
        public string Path { get; private set; }
        private WMIRegistryKey(RegistryHive hive, string path, ManagementClass classInstance)
        {
            this.classInstance = classInstance;
            Hive = hive;
            Path = path;
        }
    }
}
