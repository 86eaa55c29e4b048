/*
 * Holds the POP3 and Exchange listener creators. It yields a listener from each creator whose
 * CanCreate accepts the settings and drops null results.
 */
namespace ALService.RemoteControl.Listeners.Factory
{
  using System.Collections.Generic;
  using System.Linq;


  internal class ListenersFactory
  {
    private List<IListenerCreator> creators = new List<IListenerCreator>();

    internal ListenersFactory()
    {
      creators.Add(new Pop3ListenerCreator());
      creators.Add(new MSExchangeListenerCreator());
    }

    public IEnumerable<IMessageListener> GetListeners(RemoteControlSettings settings)
    {
      // The query is lazy, so each enumeration calls the creators again and builds new listeners.
      return from x in creators
             where x.CanCreate(settings)
             select x.Create(settings) into x
             where x != null
             select x;
    }
  }
}
