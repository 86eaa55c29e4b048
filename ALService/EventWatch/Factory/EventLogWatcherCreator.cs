/*
 * Builds a watcher over the Security event log of one monitored server. It is limited to the event
 * IDs in DCSpy.EvArr, and real-time monitoring is on unless a caller turns it off.
 */
namespace ALService.EventWatch.Factory
{
  using global::ALService.Infrastructure;


  internal class EventLogWatcherCreator : IEventWatcherCreator
  {
    public EventLogWatcherCreator()
    {
      RealTimeMonitoring = true;
    }

    public bool RealTimeMonitoring { get; set; }

    public IEventWatcher CreateWatcher(MonitoredServerState server)
    {
      // A null server yields null rather than a watcher, so callers must check the result.
      if (server == null)
        return null;

      TraceLog.Instance.TraceInformation(TraceSubsystem.Monitoring, "Init Domain watcher, server: {0}", server.Name);

      // ReadLogHours is read only here, so changing it later does not affect watchers already
      // built.
      EventWatcher watcher = new global::ALService.EventWatch.EventWatcher(ReadLogHours)
      {
        ServerState = server,
        LogName = "Security",
        RealtimeMonitoring = RealTimeMonitoring,
      };

      watcher.MonitoredEventIDs.UnionWith(DCSpy.EvArr);

      return watcher;
    }

    public int ReadLogHours { get; set; }
  }
}
