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
			// The local settings type converts implicitly to the generated service type, through
			// the conversion operators of RemoteControlSettings.
			ServiceAction(x => x.SetRemoteControlSettings(remoteSettings));
		}

		internal RemoteControlSettings GetRemoteControlSettings()
		{
			return ServiceAction(x => x.GetRemoteControlSettings());
		}
	}
}
