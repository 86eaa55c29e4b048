/*
 * Every plugin has a Priority; service plugins also get hooks for service start, service stop and
 * arriving events.
 */
using ALService.EventWatch;

namespace ALService.Plugins
{
    public interface IPlugin
    {
        int Priority { get; }
    }

    public interface IServicePlugin : IPlugin
    {
        void OnServiceStart();
        void OnServiceStop();
        void OnEventArrived(DCSpyEventArgs args);
    }
}
