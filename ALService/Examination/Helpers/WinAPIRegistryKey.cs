using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace ALService.Examination.Helpers
{
    /// <summary>
    /// Registry key reached through advapi32 directly, holding a raw integer handle; used for
    /// remote hives.
    /// </summary>
    public class WinAPIRegistryKey : IRegistryKey
    {
        private enum RegType
        {
            REG_NONE = 0, 
            REG_SZ, 
            REG_EXPAND_SZ, 
            REG_BINARY, 
            REG_DWORD, 
            REG_DWORD_BIG_ENDIAN, 
            REG_LINK, 
            REG_MULTI_SZ, 
            REG_RESOURCE_LIST, 
            REG_FULL_RESOURCE_DESCRIPTOR, 
            REG_RESOURCE_REQUIREMENTS_LIST, 
            REG_QWORD
        }

        private const int ERROR_SHARING_VIOLATION = 32;


        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern int RegLoadKey(
            int hKey, 
            string lpSubKey, 
            string lpFile);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegEnumKeyEx(
            int hkey,
            int index,
            StringBuilder lpName,
            ref int lpcbName,
            IntPtr reserved,
            IntPtr lpClass,
            IntPtr lpcbClass,
            IntPtr lpftLastWriteTime);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegConnectRegistry(
            string lpmachineName,
            RegistryHive hive,
            ref int phKResult);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegOpenKey(int hKey, string lpSubKey, ref int phkResult);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int RegQueryValueEx(
            int hkey, 
            string lpValueName, 
            IntPtr lpReserved, 
            ref RegType lpType,
            StringBuilder data,
            ref int lpcbData);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegQueryInfoKey(
            int hkey,
            StringBuilder lpClass, 
            ref int lpcbClass,
            IntPtr lpReserved, 
            out int lpcSubKeys, 
            out int lpcbMaxSubKeyLen,
            out int lpcbMaxClassLen, 
            out int lpcValues, 
            out int lpcbMaxValueNameLen, 
            out int lpcbMaxValueLen, 
            out int lpcbSecurityDescriptor, 
            IntPtr lpftLastWriteTime);

        private string name;

        public string Name
        {
            get { return name; }
        }
        private int Handle { get; set; }
        private int MaxKeySize { get; set; }

        /// <summary>
        /// The return code is ignored; on failure the out values stay as the call left them. The
        /// class buffer has length zero, so the class name is normally empty.
        /// </summary>
        private void LoadInfo()
        {
            var className = new StringBuilder();
            int classLen = 0;
            int subKeyCount, maxSubKeyLen, maxClassLen, valueCount, 
                maxValueNameLen, maxValueLen, securityDescriptorLen;
            
            RegQueryInfoKey(Handle,
                className,
                ref classLen,
                IntPtr.Zero,
                out subKeyCount,
                out maxSubKeyLen,
                out maxClassLen,
                out valueCount,
                out maxValueNameLen,
                out maxValueLen,
                out securityDescriptorLen,
                IntPtr.Zero);
            // Longest subkey name in characters, without the terminating null; GetSubKeyNames adds
            // one for it.
            MaxKeySize = maxSubKeyLen;
            name = className.ToString();
        }

        /// <summary>
        /// First call passes a zero-size buffer only to learn the needed size in bytes; the second
        /// call reads the data. The buffer is sized in characters from a byte count, which only
        /// over-allocates for Unicode text.
        /// </summary>
        public string GetValue(string valueName)
        {
            var lpType = RegType.REG_NONE;
            var data = new StringBuilder();
            int lpcbData = 0;
            // The result of the sizing call is overwritten; only the second call's result is
            // checked.
            var lresult = RegQueryValueEx(Handle, valueName, IntPtr.Zero, ref lpType, data, ref lpcbData);
            data = new StringBuilder(lpcbData);
            lresult = RegQueryValueEx(Handle, valueName, IntPtr.Zero, ref lpType, data, ref lpcbData);
            if (lresult != 0)
            {
                throw ALService.GetExceptionForWin32Error(lresult);
            }
            return data.ToString();
        }

        public static WinAPIRegistryKey OpenRemoteBaseKey(RegistryHive registryHive, string computerName)
        {
            var phKResult = 0;
            var result = RegConnectRegistry(
                computerName,
                registryHive,
                ref phKResult);

            if (result != 0)
            {
                throw ALService.GetExceptionForWin32Error(result);
            }

            return new WinAPIRegistryKey(phKResult);
        }

        public IRegistryKey OpenSubKey(string subKeyName)
        {
            var phKResult = 0;
            var result = RegOpenKey(
                Handle,
                subKeyName,
                ref phKResult);
            if (result != 0)
            {
                throw ALService.GetExceptionForWin32Error(result);
            }
            return new WinAPIRegistryKey(phKResult);
        }

        /// <summary>
        /// Enumerates from index 0 until RegEnumKeyEx returns nonzero, which covers both the end of
        /// the list and any error. The length is reset each pass because the call overwrites it
        /// with the name length.
        /// </summary>
        public string[] GetSubKeyNames()
        {
            var names = new List<string>();
            int index = 0;
            int nameLength = MaxKeySize + 1;
            var sb = new StringBuilder(MaxKeySize + 1);
            while (RegEnumKeyEx(Handle, index, sb, ref nameLength, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) == 0)
            {
                names.Add(sb.ToString());
                index++;
                nameLength = MaxKeySize + 1;
            }
            return names.ToArray();
        }

        private static Exception GetError()
        {
            return Marshal.GetExceptionForHR(Marshal.GetHRForLastWin32Error());
        }

        private WinAPIRegistryKey(int handle)
        {
            Handle = handle;
            LoadInfo();
        }

        /// <summary>
        /// The name parameter shadows the field, so the final segment is assigned back to the
        /// parameter and the Name property keeps the value set by LoadInfo.
        /// </summary>
        private WinAPIRegistryKey(int handle, string name)
        {
            Handle = handle;
            LoadInfo();
            var strings = name.Split('\\');
            name = strings.Where(x => !string.IsNullOrEmpty(x)).Last();
        }

        /// <summary>
        /// Environment variables in the path are expanded locally, on this machine, before the
        /// call.
        /// </summary>
        public void LoadKey(string subkey, string file)
        {
            file = Environment.ExpandEnvironmentVariables(file);
            int lresult = RegLoadKey(Handle, subkey, file);
            if (lresult != 0)
            {
                // A sharing violation is tolerated: the hive file is in use, so the load is
                // treated as done.
                if (lresult != ERROR_SHARING_VIOLATION)
                {
                    throw ALService.GetExceptionForWin32Error(lresult);
                }
            }
        }

        public string[] GetValueNames()
        {
            throw new NotSupportedException();
        }
    }
}
