/*
 * Read-only view of a registry key; OpenSubKey returns the same abstraction, so a key tree can be
 * walked without touching RegistryKey directly.
 */
using System;
using Microsoft.Win32;

namespace ALService.Examination.Helpers
{
    public interface IRegistryKey
    {
        String Name { get; }
        String GetValue(String valueName);
        IRegistryKey OpenSubKey(String subKeyName);
        String[] GetSubKeyNames();
        String[] GetValueNames();
    }
}
