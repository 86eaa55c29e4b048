/*
 * Factory that builds an IEventWatcher for a given MonitoredServerState and exposes a ReadLogHours
 * setting.
 */
using ALService.EventWatch;

namespace ALService.EventWatch.Factory
{
    interface IEventWatcherCreator
    {
        IEventWatcher CreateWatcher(MonitoredServerState server);
        int ReadLogHours { get; set; }
    }
}
