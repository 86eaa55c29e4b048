/*
 * Finds plugin types in DLLs under the Plugins folder next to the application base directory, and
 * exposes them through one process-wide instance. Each property loads its kind on first use.
 * LoadPlugins scans every subfolder and skips a fixed set of library file names. LoadPlugin then
 * reflects over each assembly and creates every type that implements the named interface. The
 * results are ordered by Priority, highest first, and cached in one list per interface.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using ALService.Infrastructure;
using System.Linq;
using ALService.Examination;
using ALService.EventWatch;

namespace ALService.Plugins
{
    /// <summary>
    /// Discovers plugins by interface name from DLLs under the Plugins folder, once per process.
    /// </summary>
    class PluginLoader
    {
        #region Interface Names

        /// <summary>
        /// Types are matched by interface name through GetInterface. If a matching type is not
        /// actually a T, the Cast fails and LoadPlugin drops its whole file.
        /// </summary>
        private static class InterfaceNames
        {
            public const string IInvestigator = "IInvestigator";
            public const string IServicePlugin = "IServicePlugin";
        }

        #endregion

        #region Properties

        public static PluginLoader Instance { get; private set; }

        #endregion

        #region C-Tors

        /// <summary>
        /// The static constructor creates the single instance before Instance is first read.
        /// </summary>
        static PluginLoader()
        {
            Instance = new PluginLoader();
        }

        private PluginLoader()
        {
        }

        #endregion

        #region Private Methods

        private IEnumerable<T> LoadPlugin<T>(string file, string interfaceName)
        {
            try
            {
                // Every type implementing the named interface is instantiated through its
                // parameterless constructor; a failure skips the whole file.
                Type[] types = Assembly.LoadFile(file).GetTypes();
                // ToList forces the instances to be created inside this try, so any failure is
                // caught per file.
                return types.Where(x => x.GetInterface(interfaceName) != null).
                    Select(Activator.CreateInstance).Cast<T>().ToList();
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core,
                    "Plugin loader. File {0} failed. Exception: \n{1}", 
                    file, ex.ToString());
                return new List<T>();
            }
        }

        private IEnumerable<T> LoadPlugins<T>(string interfaceName)
            where T : IPlugin
        {
            try
            {
                // These files are compared by name, ignoring case, in any subfolder and are never
                // loaded.
                var offlimits = new[] { "ExchangeSOAP.dll", "NetWrixLib.dll", "ALObjFilter.dll", "splash.dll", "splash64.dll" };
                string pluginsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins");

                // Directory.GetFiles runs here, so a missing Plugins folder is caught below.
                // Filtering, loading and sorting are deferred until the caller enumerates the
                // result.
                return
                    Directory.GetFiles(pluginsPath, 
                          "*.dll", SearchOption.AllDirectories).
                        Where(x => !offlimits.Contains(Path.GetFileName(x), StringComparer.OrdinalIgnoreCase)).
                        SelectMany(x => LoadPlugin<T>(x, interfaceName)).OrderByDescending(x => x.Priority);
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
                return new List<T>();
            }
        }

        #endregion

        #region Public Properties

        public IEnumerable<IInvestigator> Investigators
        {
            get
            {
                // An empty result means loading is attempted again on the next access.
                if (loadedInvestigators.Count == 0)
                {
                    loadedInvestigators.AddRange(LoadPlugins<IInvestigator>(InterfaceNames.IInvestigator));
                }
                return loadedInvestigators;
            }
        }

        public IEnumerable<IServicePlugin> ServicePlugins
        {
            get
            {
                if (loadedServicePlugins.Count == 0)
                {
                    // AddRange enumerates the deferred query, so assemblies are loaded and plugins
                    // created at this point.
                    loadedServicePlugins.AddRange(LoadPlugins<IServicePlugin>(InterfaceNames.IServicePlugin));
                }
                return loadedServicePlugins;
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// These lists back the two properties and are filled at most once, unless a load found
        /// nothing.
        /// </summary>
        private List<IInvestigator> loadedInvestigators = new List<IInvestigator>();
        private List<IServicePlugin> loadedServicePlugins = new List<IServicePlugin>();

        #endregion
    }
}
