/*
 * Holds a process-wide singleton, created by the static constructor, that counts running
 * monitoring under a lock and traces each change, and exposes the service's base directory.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace ALService.Infrastructure
{
    internal class ProgramInfo
    {
        static ProgramInfo()
        {
            Instance = new ProgramInfo();
        }

        object csObj = new Object();

        int runningMonitoredServers;

        private ProgramInfo()
        {
        }

        public static ProgramInfo Instance { get; private set; }

        public void MonitoringRun()
        {
            lock (csObj)
            {
                // There is no bounds check, so an unmatched MonitoringStopped drives the count
                // below zero.
                runningMonitoredServers++;
                TraceLog.Instance.TraceInformation(TraceSubsystem.Empty, "PROGRAMINFO: Monitoring runned. Total monitoring count {0}", runningMonitoredServers);
            }
        }

        public void MonitoringStopped()
        {
            lock (csObj)
            {
                runningMonitoredServers--;
                TraceLog.Instance.TraceInformation(TraceSubsystem.Empty, "PROGRAMINFO: Monitoring stopped. Total monitoring count {0}", runningMonitoredServers);
            }
        }

        public static string ServiceDirectoryPath
        {
            get
            {
                // When BaseDirectory ends with a separator, as it normally does, GetDirectoryName
                // only strips it: C:\Svc\ gives C:\Svc.
                return Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory);
            }
        }

    }
}
