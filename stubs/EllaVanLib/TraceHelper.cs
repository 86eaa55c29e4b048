// Stand-in for the maker's trace set-up (EllaVanLib.TraceHelper), which cannot be had.
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EllaVanLib
{
    public static class TraceHelper
    {
        /// <summary>Sends System.Diagnostics.Trace output to a log file named after the program, beside it.</summary>
        public static void InitTracing()
        {
            var exe = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var file = Path.ChangeExtension(exe.Location, ".log");
            Trace.Listeners.Add(new TextWriterTraceListener(file));
            Trace.AutoFlush = true;
        }
    }
}
