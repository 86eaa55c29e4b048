using ALService.Infrastructure;

namespace ALService.RemoteControl.Listeners.Factory
{
	class Pop3ListenerCreator : IListenerCreator
	{
		public bool CanCreate(RemoteControlSettings settings)
		{
			// A POP3 listener is created only when both the server address and the account are
			// non-empty.
			return (settings.Type == Protocol.POP3) && (!string.IsNullOrEmpty(settings.ServerAddress)) && (!string.IsNullOrEmpty(settings.Account));
		}

		public IMessageListener Create(RemoteControlSettings settings)
		{
			return new Pop3Listener(settings);
		}
	}
}
