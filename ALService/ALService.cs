/*
 * Runs the Windows service that starts the program's components and exposes them through two WCF
 * hosts. OnStart first migrates the old license and settings files, then starts background threads
 * that load ALInfo and the DCSpy plugins, opens both hosts and queues three worker loops on the
 * thread pool. OnStop stops event reading and the plugins, saves ILManager, ALInfo and session
 * state, and disposes the managed object list. The plugin list also serves as its own lock, and
 * console mode reuses the same start and stop paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using ALService.Contracts;
using ALService.EventWatch;
using ALService.Infrastructure;
using ALService.Plugins;
using ALService.Tasks;
using ALService.Infrastructure.OldALEUpdater;
using ALService.Entities.ALInfos;
using ALService.Entities.ManagedObjects;
using NetWrixLib.Audit;

namespace ALService
{
    public class ALService : ServiceBase
    {
        /// <summary>
        /// Manual-reset and initially unsignaled. OnStop sets it, and OnStart tests it once without
        /// waiting, so a stop that is already signaled ends startup before any files or hosts are
        /// touched.
        /// </summary>
        private ManualResetEvent evStop = new ManualResetEvent(false);
        private ServiceHost shALFacade;
        private ServiceHost shWebFacade;
        /// <summary>
        /// StartPlugins fills this list once, and every pass over the plugins locks on the list
        /// itself.
        /// </summary>
        private List<IServicePlugin> plugins = new List<IServicePlugin>();
        /// <summary>
        /// OnStart takes this from DCSpy.Instance before it starts the InitDCSpy thread, and
        /// SubscribePlugins relies on that order.
        /// </summary>
        private DCSpy dcSpy;

        public ALService()
        {
            ServiceName = "alservice";
        }

        #region init DCSpy
        /// <summary>
        /// Runs on its own thread from OnStart, so a failure here is traced on that thread rather
        /// than failing OnStart.
        /// </summary>
        private void InitDCSpy()
        {
            try
            {
                // Sessions load first. Plugins receive events only after OnServiceStart has run on
                // them, and the managed object list loads last.
                SessionManager.Instance.Load();
                StartPlugins();
                SubscribePlugins();
                SettingsManager.Instance.LoadManagedObjectList();
            }
            catch (Exception exc)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core,"{0}" ,exc);
            }
        }

        #endregion

        /// <summary>
        /// Passes the code straight to Policy, so callers here get the same mapping.
        /// </summary>
        internal static Exception GetExceptionForWin32Error(int error)
        {
            return Policy.GetExceptionForWin32Error(error);
        }

        /// <summary>
        /// Strips a leading "%{" and the last character. For example, "%{S-1-5-21}" (11 characters)
        /// gives Substring(2, 8) = "S-1-5-21". Any other string is returned unchanged.
        /// </summary>
        public static string UnbraceSid(string strSid)
        {
            if (strSid.StartsWith("%{"))
                return strSid.Substring(2,strSid.Length-3);
            return strSid;
        }

        #region Plugins

        private void StartPlugins()
        {
            lock (plugins)
            {
                // Appends the loader's plugins, then calls OnServiceStart on each in list order.
                // An exception from one plugin skips the rest and reaches InitDCSpy's catch.
                plugins.AddRange(PluginLoader.Instance.ServicePlugins);

                plugins.ForEach(x => x.OnServiceStart());
            }
        }

        private void SubscribePlugins()
        {
            lock (plugins)
            {
                // Adds one handler per plugin, so each DCSpy event is forwarded to every plugin in
                // list order.
                plugins.ForEach(x => dcSpy.EventArrived += (o, ea) => x.OnEventArrived(ea));
            }
        }

        private void StopPlugins()
        {
            lock (plugins)
            {
                // If OnStop runs before StartPlugins has filled the list, no plugin is called.
                plugins.ForEach(x => x.OnServiceStop());
            }
        }

        #endregion

        protected override void OnStart(string[] args)
        {
            // Registered first so that failures on any thread started below are written to the
            // event log and traced.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;

            try
            {
                try
                {
                    if (!Program.IsConsoleMode())
                    {
                        // Asks the service control manager for three more minutes (180000 ms).
                        // This is skipped in console mode, and a failure is only traced.
                        RequestAdditionalTime((int)TimeSpan.FromMinutes(3).TotalMilliseconds);
                    }
                }
                catch(Exception e)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
                }

                dcSpy = DCSpy.Instance;    

                // WaitOne(0) only tests the event, so a stop signaled before this point ends
                // startup here.
                if (evStop.WaitOne(0))
                    return;
                // Set before the updater and the loader threads, which resolve relative paths.
                Environment.CurrentDirectory = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);

                Program.PrintConsoleInfo("Old license checking...");
                var updater = new Updater();
                updater.ReplaceLicense();
                // An old alinfo.bin becomes settings.xml and alinfo.xml before the account list loads.
                updater.UpdateSettings();
                Program.PrintConsoleInfo("Success");

                Program.PrintConsoleInfo("ALInfo.Instance creation...");
                // ALInfo loads on a background thread, so OnStart does not wait for it, and the
                // process can exit before the load finishes.
                new Thread(ALInfo.Instance.Load) { IsBackground = true }.Start();
                Program.PrintConsoleInfo("Success");

                Program.PrintConsoleInfo("InitDCSpy...");
                new Thread(InitDCSpy) { IsBackground = true }.Start();
                Program.PrintConsoleInfo("Success");

                Program.PrintConsoleInfo("Current directory is {0}", Environment.CurrentDirectory);

                Program.PrintConsoleInfo("InitTraceSystem...");
                TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "Tracing started");
                Program.PrintConsoleInfo("Success");

                Program.PrintConsoleInfo("Service hosts creation...");
                shALFacade = new ServiceHost(typeof(ALFacade));
                shWebFacade = new ServiceHost(typeof(ALWebFacade));
                Program.PrintConsoleInfo("Success");

                Program.PrintConsoleInfo("Opening...");
                // If either host fails to open, the outer catch traces the error and rethrows it,
                // so the start fails.
                shALFacade.Open();
                shWebFacade.Open();
                Program.PrintConsoleInfo("Success");

                // These three loops run on pool threads so OnStart can return. Their exceptions
                // are not caught here and reach the unhandled-exception handler.
                ThreadPool.QueueUserWorkItem((o) =>
                {   
                    ILManager.Instance.StartCleanLoop();
                });

                ThreadPool.QueueUserWorkItem((o) =>
                {
                    SettingsManager.Instance.StartRemoteControl();
                });

                ThreadPool.QueueUserWorkItem((o) =>
                {
                    ReadEventsManager.Instance.Start();
                });
            }
            catch (Exception exc)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, "{0}", exc);
                // Rethrown after tracing so that the service start is reported as failed.
                throw;
            }
        }

        /// <summary>
        /// Console mode reaches the protected OnStart and OnStop through these two methods.
        /// </summary>
        internal void StartConsole(string[] args)
        {
            OnStart(args);
        }

        internal void StopConsole()
        {
            OnStop();
        }

        protected override void OnStop()
        {
            try
            {
                // Event reading is stopped first, then the plugins, and state is saved only after
                // evStop is set. An exception from any step skips all the steps after it and is
                // only traced.
                ReadEventsManager.Instance.Stop();
                StopPlugins();
                evStop.Set();
                ILManager.Instance.Save(false);
                ALInfo.Instance.Save();
                SessionManager.Instance.Save();
                var managedObjects = SettingsManager.Instance.ManagedObjectsList;
                if (managedObjects != null)
                {
                    // Disposed while holding the list's own lock, so disposal waits for any other
                    // holder of that lock.
                    lock (managedObjects)
                    {
                        managedObjects.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
            }
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // Event log failures are swallowed so that the dump and the trace below still run.
                EventLog.WriteEntry(String.Format("ALService:\n{0}",
                                                  e.ExceptionObject), EventLogEntryType.Error);
            }
            catch (Exception)
            {
            }
            CCLRDump.Dump();
            TraceLog.Instance.TraceError("Unhandled exception:\n{0}\n{1}", sender, e.ExceptionObject);
        }
    }
}
