/*
 * The process entry point. It exits at once if the same Windows user already has an instance
 * running in this session. Otherwise it sets the working directory to the executable's folder,
 * shows the splash screen, and runs the WPF App. The static helpers close the splash, release the
 * instance mutex, and marshal calls onto the UI thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using ALTool.ALService;

namespace ALTool
{
	public static class AppMain
	{
		const string Guid = "3a1ec755-93ee-4ade-9862-834d30754538";
		private static Mutex mutex;
		private static SplashScreen splashScreen;
		private static readonly object csObj = new object();

		public static bool IsAlreadyRunning()
		{
			bool createNew;
			// The "Local\" prefix plus the user's SID makes the check apply per user within the
			// current session.
			string mutexName = "Local\\{" + Guid + WindowsIdentity.GetCurrent().User + "}";
			mutex = new Mutex(false, mutexName, out createNew);
			// WaitOne(0) does not block. It returns false when another instance owns the mutex,
			// and this method then reports true.
			return !mutex.WaitOne(0);
		}

		[STAThread]
		public static void Main()
		{
			if(IsAlreadyRunning())
				return;
			// This is needed so that relative paths such as the splash bitmap resolve against the
			// install folder, whatever the launch directory.
			Environment.CurrentDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
			OpenSplashScreen();
			var app = new App();
			app.InitializeComponent();
			app.Run();
		}

		/// <summary>
		/// The mutex must be released on the thread that acquired it in IsAlreadyRunning, because
		/// ReleaseMutex throws on any other thread.
		/// </summary>
		public static void DisposeMutex()
		{
			mutex.ReleaseMutex();
			mutex = null;
		}
#region SplashScreen

		private static void OpenSplashScreen()
		{
			lock(csObj)
			{
				splashScreen = new SplashScreen("resources/splash.bmp");
				splashScreen.Show(true);
			}
		}

		internal static void CloseSplashScreen()
		{
			lock(csObj)
			{
				// The null check makes repeated calls harmless once the splash has been closed.
				if(splashScreen == null) return;
				splashScreen.Close(TimeSpan.FromSeconds(0));
				splashScreen = null;
			}
		}

		internal static void InvokeInGuiThread(Action action)
		{
			// Dispatcher.Invoke blocks the caller until the action has finished on the UI thread.
			App.Current.Dispatcher.Invoke(action);
		}

		internal static object InvokeInGuiThread(Func<object> action)
		{
			return App.Current.Dispatcher.Invoke(action);
		}
#endregion
	}
}
