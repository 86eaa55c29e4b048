/*
 * Shared definitions: bit-flag subsystem codes, numbered task types, and a late-bound COM view of
 * ADSI IADsLargeInteger for reading 64-bit directory values as two 32-bit halves.
 */
using System;
using System.Runtime.InteropServices;

namespace ALService.Infrastructure
{
    [Flags]
    enum SubsystemCodes
    {
        Empty               = 0x00000000,
        Core                = 0x00000001,
        Examination         = 0x00000002,
        RemoteControl       = 0x00000004,
        EventNotifications  = 0x00000008,
        ProcessFinding      = 0x00000010,
        Security            = 0x00000020,
        AccountManagement   = 0x00000040,
        Extended            = 0x00000080,
        Undefined           = 0x00000100,
        Network             = 0x00000200,
        Monitoring          = 0x00000400,
        License             = 0x00000800,
        POP3Extended        = 0x00001000,
        NotifyListExtended  = 0x00002000,
        ExtendedMonitoring  = 0x00004000,
        MonitoringProfiler  = 0x00008000,
        Updating            = 0x00010000,
        EmailNotifications  = 0x00020000,
        /// <summary>
        /// Default is 0x20F6D; it leaves out Examination, ProcessFinding, Extended, POP3Extended,
        /// NotifyListExtended, ExtendedMonitoring, MonitoringProfiler and Updating, so (Default
        /// &amp; Examination) is 0.
        /// </summary>
        Default             = Core | RemoteControl | EventNotifications | Security |
                              AccountManagement | Undefined | Network | Monitoring |
                              License | EmailNotifications
    }

    public enum TaskTypes
    {
        /// <summary>
        /// Explicit values keep each number fixed even if members are reordered.
        /// </summary>
        Unlock = 0,
        Investigate = 1,
        PasswordReset = 2,
        NextLogonPwdReset = 3,
    }

    /// <summary>
    /// IADsLargeInteger parse class
    /// </summary>
    [Guid("9068270B-0939-11D1-8BE1-00C04FD8D503")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsLargeInteger
    {
        /// <summary>
        /// Calls go through IDispatch by these DispIds. Combine as ((long)HighPart &lt;&lt; 32) |
        /// (uint)LowPart, reading LowPart unsigned; e.g. HighPart 1 and LowPart -1 give 8589934591.
        /// </summary>
        [DispId(2)]
        int HighPart { get; set; }
        
        [DispId(3)]
        int LowPart { get; set; }
    }
}
