using System;
using System.Management;

namespace ALService.EventWatch
{
    class CustomizedManagementEventWatcher:DefaultManagementEventWatcher
    {
        public CustomizedManagementEventWatcher(MonitoredServerState server)
            : base(server)
        {
            // WMI watcher on the remote server's Security event log, limited to the event IDs in
            // DCSpy.EvArr.
            var scope = new ManagementScope(string.Format(@"\\{0}\root\CIMV2", server.Name));
            var query = CreateMonitoringQuery();

            watcher = new ManagementEventWatcher(scope, query);
            ServerState = server;

            // Five-second timeouts keep WaitForNextEvent from blocking forever. A timeout is a
            // normal empty poll.
            scope.Options.Timeout = new TimeSpan(0, 0, 5);
            watcher.Options.Timeout = new TimeSpan(0, 0, 5);
            watcher.Scope.Options.Impersonation = ImpersonationLevel.Impersonate;
            watcher.Scope.Options.Authentication = AuthenticationLevel.Default;
            watcher.Scope.Options.EnablePrivileges = true;
        }

        private ManagementEventWatcher watcher;

        public override void Dispose()
        {
            watcher.Dispose();
        }

        protected override void Connect()
        {
            watcher.Scope.Connect();
        }
        
        protected override void ExecuteQuery()
        {
            try
            {
                using (var e = watcher.WaitForNextEvent())
                {
                    var arg = new DCSpyEventArgs(e, ServerState.Name);
                    eventArrived.RaiseEvent(this, arg);
                    // The record number and time are passed on after the event is raised, so the
                    // read position moves only once handlers have run.
                    EventRecordRead(arg.RecordNumber, arg.TimeGenerated);
                }
            }
            catch (ManagementException e)
            {
                // A timeout only means that no event arrived. Any other WMI error disposes the
                // watcher and is rethrown.
                if (e.ErrorCode != ManagementStatus.Timedout)
                {
                    Dispose();
                    throw;
                }
            }
        }

        private EventQuery CreateMonitoringQuery()
        {
            var evArr = DCSpy.EvArr;
            var idMappingPart = "";
            var evCount = evArr.Length;
            if (evCount > 0)
            {
                idMappingPart = GetFormatedEventIdQueryPart(0, true);
            }

            for (int i = 1; i < evCount; i++)
            {
                idMappingPart += GetFormatedEventIdQueryPart(i, true);
            }
            // WITHIN 1 polls for new log records every second.
            var monitoringQuery = string.Format("SELECT * FROM __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_NTLogEvent' AND TargetInstance.LogFile = 'Security' AND ({0})", idMappingPart);
            return new EventQuery(monitoringQuery);
        }

    }
}
