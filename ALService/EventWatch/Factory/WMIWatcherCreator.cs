using System;
using ALService.Infrastructure;
using ALService.Properties;

namespace ALService.EventWatch.Factory
{
    internal class WMIWatcherCreator : IEventWatcherCreator
    {
        /// <summary>
        /// Returns null when the server has no name, so callers must check the result.
        /// </summary>
        public IEventWatcher CreateWatcher(MonitoredServerState server)
        {
            if (string.IsNullOrEmpty(server.Name))
            {
                return null;
            }
            TraceLog.Instance.TraceInformation(TraceSubsystem.Monitoring, "Init WMI Domain watcher, server: {0}", server.Name);
            IEventWatcher watcher;
            if (UseWatcher)
            {
                watcher = new CustomizedManagementEventWatcher(server);
            }
            else
            {
                watcher = new QueryManagementEventWatcher(server);
            }
            watcher.ReadLogHours = ReadLogHours;
            return watcher;
        }

        public int ReadLogHours { get; set; }

        /// <summary>
        /// Reads the UseWatcher registry value; nonzero selects the customized watcher. If the key
        /// cannot be read the customized watcher is chosen, while a missing value means the query
        /// watcher.
        /// </summary>
        private static bool UseWatcher
        {
            get
            {
                try
                {
                    var key = EllaVanLib.DB_Utils.GetOrCreateWorkedRegistryKey(
                        "Ellavan\\" + Resources.ProductCode,
                        Microsoft.Win32.Registry.LocalMachine);
                    var val = (int) key.GetValue("UseWatcher", 0);
                    return val != 0;
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
                    return true;
                }
            }
        }
    }
}
