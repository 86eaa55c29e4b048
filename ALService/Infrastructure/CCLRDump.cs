using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ALService.Infrastructure
{
    /// <summary>
    /// Writes a dump of the whole process beside the service, for an unhandled exception.
    /// </summary>
    static class CCLRDump
    {
        private const int MiniDumpWithFullMemory = 2;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, int processId, SafeFileHandle hFile, int dumpType,
                                                     IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        public static void Dump()
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("ALService_{0:yyyyMMdd_HHmmss}.dmp", DateTime.Now));
            try
            {
                bool written;
                using (var process = Process.GetCurrentProcess())
                using (var file = new FileStream(fileName, FileMode.Create))
                    written = MiniDumpWriteDump(process.Handle, process.Id, file.SafeFileHandle, MiniDumpWithFullMemory, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                if (!written)
                    File.Delete(fileName);
            }
            catch (Exception e)
            {
                File.Delete(fileName);
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
            }
        }
    }
}
