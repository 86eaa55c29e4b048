/*
 * Optional minId defaults to 0, a value compiled into each call site that omits it.
 */
namespace ALService.EventWatch.ProcessFinding
{
    interface IRequester
    {
        void Request(ProcessEventArgs args, uint minId = 0);
    }
}
