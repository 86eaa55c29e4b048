/*
 * Gathers license exceptions from every client passed to RegisterClient into one process-wide
 * LicenseException event and raises it on the GUI dispatcher. Events that arrive while
 * GuiDispatcher is null are dropped, and listeners run only while RaiseLicenseExceptions is true.
 */
using System.ServiceModel;
using ALTool.Utils;
using System;
using System.Windows.Threading;

namespace ALTool.Clients
{
	internal class ClientEventRegister
	{
		object csObj = new object();

		public static ClientEventRegister Instance { get; private set; }

		public Dispatcher GuiDispatcher { get; set; }

		public bool RaiseLicenseExceptions { get; set; }

		private ClientEventRegister()
		{
			RaiseLicenseExceptions = true;
		}

		static ClientEventRegister()
		{
			Instance = new ClientEventRegister();
		}

		event EventHandler<LicenseInfoEventArgs> licenseListeners;

		/// <summary>
		/// Handlers are added and removed under csObj, so concurrent subscriptions can't overwrite
		/// each other's delegate.
		/// </summary>
		public event EventHandler<LicenseInfoEventArgs> LicenseException
		{
			add
			{
				lock (csObj) licenseListeners += value;
			}
			remove
			{
				lock (csObj) licenseListeners -= value;
			}
		}

		void OnLicenseException(object sender, LicenseInfoEventArgs args)
		{
			if (GuiDispatcher != null)
			{
				// The listeners are read under csObj and called after it is released, so the GUI
				// thread can subscribe or unsubscribe while a worker waits on Invoke.
				EventHandler<LicenseInfoEventArgs> listeners;
				lock (csObj)
					listeners = licenseListeners;
				GuiDispatcher.Invoke(() =>
				{
					// RaiseLicenseExceptions is read on the GUI thread when the call runs, so
					// turning it off also silences exceptions already queued.
					if (listeners != null && RaiseLicenseExceptions)
						listeners(sender, args);
				});
			}
		}

		public void RegisterClient<T, T1>(DefaultServiceClient<T, T1> client) where T : ClientBase<T1> where T1: class
		{
			client.LicenseException += client_LicenseException;
		}

		void client_LicenseException(object sender, LicenseInfoEventArgs e)
		{
			OnLicenseException(sender, e);
		}
	}
}
