namespace ALService.Infrastructure
{
  using System;
  using System.ComponentModel;
  using System.Runtime.InteropServices;
  using System.Security.Principal;


  internal static class NTAccountHelper
  {
    public static string GetFQDNFromNetbios(string netbiosName)
    {
      DOMAIN_CONTROLLER_INFO di;
      IntPtr pdi = IntPtr.Zero;
      try
      {
        // DS_IS_FLAT_NAME | DS_RETURN_DNS_NAME: the input is read as a
        // NetBIOS name, and the DNS domain name comes back.
        int result = DsGetDcName("", netbiosName, null, "", (uint) (DSGETDCNAME_FLAGS.DS_IS_FLAT_NAME | DSGETDCNAME_FLAGS.DS_RETURN_DNS_NAME), out pdi);
        // A nonzero return is a Win32 error code, and Win32Exception carries it along with its
        // system message.
        if (result != 0)
          throw new Win32Exception(result);
        di = (DOMAIN_CONTROLLER_INFO) Marshal.PtrToStructure(pdi, typeof (DOMAIN_CONTROLLER_INFO));
        return di.DomainName;
      }
      finally
      {
        // The buffer that DsGetDcName allocates is released with NetApiBufferFree. This runs on
        // both the success and the failure path.
        NetApiBufferFree(pdi);
      }
    }

    public static string ToUserPrincipalName(this NTAccount account)
    {
      string[] parts = account.Value.Split('\\');
      return parts[1] + "@" + NTAccountHelper.GetFQDNFromNetbios(parts[0]);
    }

    /// <summary>
    /// CharSet.Auto picks the Unicode entry point on NT-based Windows, which matches the Unicode
    /// layout of DOMAIN_CONTROLLER_INFO.
    /// </summary>
    [DllImport("Netapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int DsGetDcName([MarshalAs(UnmanagedType.LPTStr)] string ComputerName, [MarshalAs(UnmanagedType.LPTStr)] string DomainName, NTAccountHelper.GuidClass DomainGuid, [MarshalAs(UnmanagedType.LPTStr)] string SiteName, uint Flags, out IntPtr pDOMAIN_CONTROLLER_INFO);

    [System.Flags]
    public enum DSGETDCNAME_FLAGS : uint
    {
      DS_FORCE_REDISCOVERY = 0x00000001,
      DS_DIRECTORY_SERVICE_REQUIRED = 0x00000010,
      DS_DIRECTORY_SERVICE_PREFERRED = 0x00000020,
      DS_GC_SERVER_REQUIRED = 0x00000040,
      DS_PDC_REQUIRED = 0x00000080,
      DS_BACKGROUND_ONLY = 0x00000100,
      DS_IP_REQUIRED = 0x00000200,
      DS_KDC_REQUIRED = 0x00000400,
      DS_TIMESERV_REQUIRED = 0x00000800,
      DS_WRITABLE_REQUIRED = 0x00001000,
      DS_GOOD_TIMESERV_PREFERRED = 0x00002000,
      DS_AVOID_SELF = 0x00004000,
      DS_ONLY_LDAP_NEEDED = 0x00008000,
      DS_IS_FLAT_NAME = 0x00010000,
      DS_IS_DNS_NAME = 0x00020000,
      DS_RETURN_DNS_NAME = 0x40000000,
      DS_RETURN_FLAT_NAME = 0x80000000
    }

    /// <summary>
    /// PtrToStructure copies the fields by position, so this field order and these types must match
    /// the native structure exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DOMAIN_CONTROLLER_INFO
    {
      [MarshalAs(UnmanagedType.LPTStr)]
      public string DomainControllerName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string DomainControllerAddress;
      public uint DomainControllerAddressType;
      public Guid DomainGuid;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string DomainName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string DnsForestName;
      public uint Flags;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string DcSiteName;
      [MarshalAs(UnmanagedType.LPTStr)]
      public string ClientSiteName;
    }

    /// <summary>
    /// Because this is a class, it marshals by reference, so the null passed for DomainGuid reaches
    /// the native side as a null pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class GuidClass
    {
      public Guid TheGuid;
    }

    [DllImport("Netapi32.dll", SetLastError = true)]
    private static extern int NetApiBufferFree(IntPtr Buffer);
  }
}
