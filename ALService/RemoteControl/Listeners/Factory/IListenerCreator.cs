/*
 * CanCreate reports whether this creator handles the given settings; Create builds the listener
 * from them.
 */
namespace ALService.RemoteControl.Listeners.Factory
{
    interface IListenerCreator
    {
        bool CanCreate(RemoteControlSettings settings);
        IMessageListener Create(RemoteControlSettings settings);
    }
}
