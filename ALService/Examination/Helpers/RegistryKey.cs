/*
 * Wraps a Microsoft.Win32.RegistryKey behind IRegistryKey. Instances come only from the static
 * OpenRemoteBaseKey factory, because the constructor is private. OpenSubKey wraps each child key
 * the same way, so callers walk the remote registry through the interface alone.
 */
namespace ALService.Examination.Helpers
{
    public class RegistryKey:IRegistryKey
    {
        public Microsoft.Win32.RegistryKey Key { get; set; }
        public string Name
        {
            get
            {
                return Key.Name;
            }
        }
        public string GetValue(string valueName)
        {
            // A missing value gives null. A value that is not a string, such as a DWORD, makes the
            // cast throw InvalidCastException.
            return (string)Key.GetValue(valueName);
        }

        public IRegistryKey OpenSubKey(string subKeyName)
        {
            return new RegistryKey(Key.OpenSubKey(subKeyName));
        }
        
        public string[] GetSubKeyNames()
        {
            return Key.GetSubKeyNames();
        }

        public string[] GetValueNames()
        {
            return Key.GetValueNames();
        }
        public static IRegistryKey OpenRemoteBaseKey(Microsoft.Win32.RegistryHive registryHive, string computerName)
        {
            return new RegistryKey(Microsoft.Win32.RegistryKey.OpenRemoteBaseKey(registryHive, computerName));
        }
        /// <summary>
        /// Private so that every wrapper comes from OpenRemoteBaseKey or OpenSubKey.
        /// </summary>
        private RegistryKey(Microsoft.Win32.RegistryKey key)
        {
            Key = key;
        }
    }
}
