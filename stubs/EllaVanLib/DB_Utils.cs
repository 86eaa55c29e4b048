// Stand-in for the maker's registry helper (EllaVanLib.DB_Utils), which cannot be had.
using System.Linq;
using Microsoft.Win32;

namespace EllaVanLib
{
    public class DB_Utils
    {
        /// <summary>Opens, creating it when missing, the key Software\subPath of the hive.</summary>
        public static RegistryKey GetOrCreateWorkedRegistryKey(string subPath, RegistryKey hive)
        {
            return hive.CreateSubKey("Software\\" + subPath);
        }

        public static RegistryKey GetOrCreateWorkedRegistryKey(string subPath, string subKey, RegistryKey hive)
        {
            return GetOrCreateWorkedRegistryKey(string.IsNullOrEmpty(subKey) ? subPath : subPath + "\\" + subKey, hive);
        }

        /// <summary>The product name without the maker's name in front, e.g. "Maker Tool" gives "Tool".</summary>
        public static string GetShortProductName(string productName)
        {
            var words = productName.Split(' ');
            return words.Length > 1 ? string.Join(" ", words.Skip(1)) : productName;
        }
    }
}
