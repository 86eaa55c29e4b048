/*
 * Starts ALService either as a Windows service or, with a "-console" argument, as an ordinary
 * console process. Main first stores the arguments in a static field, because the mode checks and
 * PrintConsoleInfo read that field later instead of taking parameters. It also hooks assembly
 * resolution before any service object exists, so dependencies stored in subfolders can still
 * load. Adding "-onstartdebug" times startup with a stopwatch and skips the key waits, so a
 * console run starts and then stops at once.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Security.Permissions;
using ALService.Infrastructure;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]

namespace ALService
{
    static class Program
    {
        private static string[] args;
        private static Stopwatch stopwatch = null;
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, ControlAppDomain = true)]
        private static void Main(string[] args)
        {
            Program.args = args;
            // Registered before ALService is constructed, because loading that type may already
            // need assemblies that only this handler can find.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;


            // The stopwatch exists only in this mode, and PrintConsoleInfo checks for null before
            // using it.
            if (IsOnStartDebugMode())
            {
                stopwatch = new Stopwatch();
                stopwatch.Start();
            }

            if (IsConsoleMode())
            {
                try
                {
                    Console.WriteLine("Starting...");

                    PrintConsoleInfo("Alservice creation...");

                    var service = new ALService();
                    
                    PrintConsoleInfo("Alservice instance created");

                    // StartConsole returns once startup is done, and the service keeps running
                    // until a key is pressed and StopConsole runs.
                    service.StartConsole(args);
                    {
                        Console.WriteLine("Press any key to stop alservice...");
                        if (!IsOnStartDebugMode())
                        {
                            Console.ReadKey();
                        }
                    }

                    Console.WriteLine("Stopping...");

                    service.StopConsole();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception: {0}", ex.ToString());

                    if (!(IsOnStartDebugMode()))
                    {
                        Console.WriteLine("Press any key to continue...");
                        Console.ReadKey();
                    }
                }
            }
            else
            {
                // Without "-console" the process hands control to the Service Control Manager, and
                // ServiceBase.Run blocks until the service stops.
                ServiceBase[] servicesToRun = new ServiceBase[]
				{
					new ALService()
				};
                ServiceBase.Run(servicesToRun);
            }
        }

        internal static bool IsConsoleMode()
        {
            // Looks for an exact argument match, ignoring case, so "-Console" counts but
            // "/console" or "-console=1" does not.
            return (args != null) && (args.Contains("-console", StringComparer.InvariantCultureIgnoreCase));
        }

        internal static bool IsOnStartDebugMode()
        {
            return (args != null) && (args.Contains("-onstartdebug", StringComparer.InvariantCultureIgnoreCase));
        }

        internal static void PrintConsoleInfo(string format, params object[] objects)
        {
            // Prints only when both flags are given, each line prefixed with the time elapsed
            // since startup.
            if (IsConsoleMode() && IsOnStartDebugMode())
            {
                if (stopwatch != null)
                {
                    var message = String.Format(format, objects);
                    Console.WriteLine("{0} : {1}", stopwatch.Elapsed, message);
                }
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                // BaseDirectory usually ends with a separator, so GetDirectoryName only drops it,
                // turning "app\bin\" into "app\bin".
                var startupPath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
                // Only the simple name is kept, so the version, culture and public key of the
                // request are ignored when matching a file.
                var assemblyToFind = new AssemblyName(args.Name).Name + ".dll";
                // Searches the whole tree below the base folder, and the first file whose name
                // matches, ignoring case, is loaded.
                var dllPaths = Directory.GetFiles(startupPath, "*.dll", SearchOption.AllDirectories);
                foreach (var dllPath in dllPaths)
                {
                    if (String.Compare(Path.GetFileName(dllPath), assemblyToFind, true) == 0)
                    {
                        return Assembly.LoadFile(dllPath);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
            }

            // Returning null lets the runtime report its normal load failure.
            return null;
        }

    }
}
