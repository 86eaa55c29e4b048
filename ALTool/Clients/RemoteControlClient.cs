using ALTool.ALService;

namespace ALTool.Clients
{
	/// <summary>
	/// Client for the remote control settings contract; it passes a null dispatcher to the base.
	/// </summary>
	internal class RemoteControlClient : DefaultServiceClient<RemoteControlSettingsClient, IRemoteControlSettings>
	{
		public RemoteControlClient()
			: base(null)
		{
		}

		protected override RemoteControlSettingsClient CreateClient()
		{
			return new RemoteControlSettingsClient();
		}

		internal void SetRemoteControlSettings(RemoteControlSettings remoteSettings)
		{
			// The local settings type is cast to the generated service type, so an explicit
			// conversion between the two must exist.
			ServiceAction(x => x.SetRemoteControlSettings((ALService.RemoteControlSettings)remoteSettings));
		}

		internal RemoteControlSettings GetRemoteControlSettings()
		{
			return (RemoteControlSettings) ServiceAction(x => x.GetRemoteControlSettings());
		}
	}
}
