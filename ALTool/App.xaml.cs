/*
 * Keeps the WPF application running when the dispatcher reports a Win32Exception whose native
 * error code is 0, by marking it handled; every other unhandled exception goes on to the default
 * handling.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace ALTool
{
	public partial class App
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			DispatcherUnhandledException += App_DispatcherUnhandledException;
		}

		private void App_DispatcherUnhandledException(Object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			var ex = e.Exception as Win32Exception;
			if (ex != null && ex.NativeErrorCode == 0)
				e.Handled = true;
		}
	}
}
