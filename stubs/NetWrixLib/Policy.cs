// Stand-in for the maker's reader of a computer's LSA audit policy (NetWrixLib.Audit.Policy), which
// cannot be had. Opening a domain controller's LSA policy needs the Windows host this machine lacks,
// so opening fails as it does when the server cannot be reached. GetExceptionForWin32Error does the
// real conversion of a Win32 error code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace NetWrixLib.Audit
{
    public class Policy : IDisposable
    {
        public enum AccessMask { ReadOnly }

        public enum AuditEventType { System, Logon, ObjectAccess, PrivilegeUse, DetailedTracking, PolicyChange, AccountManagement, DirectoryServiceAccess, AccountLogon }

        [Flags]
        public enum AuditEventOption { None = 0, Success = 1, Failure = 2 }

        private const int RPC_S_SERVER_UNAVAILABLE = 1722;

        public Policy(string server, AccessMask access)
        {
            throw GetExceptionForWin32Error(RPC_S_SERVER_UNAVAILABLE);
        }

        public bool AuditingEnabled { get; private set; }

        public Dictionary<AuditEventType, AuditEventOption> AuditEventTypeInformation { get; private set; }

        public void Dispose()
        {
        }

        public static Exception GetExceptionForWin32Error(int error)
        {
            var win32 = new Win32Exception(error);
            switch (error)
            {
                case 2: return new FileNotFoundException(win32.Message, win32);
                case 3: return new DirectoryNotFoundException(win32.Message, win32);
                case 5: return new UnauthorizedAccessException(win32.Message, win32);
                case 8:
                case 14: return new OutOfMemoryException(win32.Message, win32);
                case 87: return new ArgumentException(win32.Message, win32);
                default: return win32;
            }
        }
    }
}
