/*
 * Runs the main console window for account lockout monitoring: it lists monitored user accounts,
 * examines where lockouts came from, and queues unlock and password-reset tasks through several
 * service clients. Startup in the constructor is strictly ordered: the service must answer, access
 * and licence are checked, then the account collection, tabs, connection keeper, updater and
 * auto-refresh timer are wired together. Account data lives in alObjsCollection, which aic fills,
 * and the UI reads it on the dispatcher thread. Refreshes, adds and removals run on pool threads,
 * while button and menu enablement is recomputed from the current tab's selection. Unexpected
 * failures all go through Crash, which shows a message and shuts the application down.
 */
using ALTool.ALService;
using ALTool.Clients;
using ALTool.Examination;
using ALTool.LicenseWindows;
using ALTool.Properties;
using ALTool.ServiceChecking;
using ALTool.Utils;
using Microsoft.Win32;
using EllaVanLib;
using EllaVanLib.DirectoryObjectPicker;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace ALTool
{
	public partial class MainWindow : Window, IDisposable
	{
		/// <summary>
		/// Registry value name under which the two filter menu checks are saved as a ViewFlags bit
		/// set.
		/// </summary>
		private const string viewFlagsValue = "viewFlags";
		/// <summary>
		/// Shared licence helper, created in the constructor and used by FillAbout and the updater,
		/// so it must exist before either runs.
		/// </summary>
		public static LicenseHelper lh;
		/// <summary>
		/// The last constructed window, used by the static Crash to find an instance on which to
		/// show the exception box; it stays null if construction failed before assignment.
		/// </summary>
		private static MainWindow instance;
		/// <summary>
		/// Set once CheckProgramAccess succeeds, so an authorization fault can then be reported as
		/// missing rights rather than as a startup licence problem.
		/// </summary>
		private bool programAccessChecked;
		private ALObjsCollection alObjsCollection;
		private TabCollection tabs;
		private ALTool.Clients.ExaminationClient examinClient;
		private SecurityClient securityClient = new SecurityClient();
		private Updater updater;
		private ConnectKeeper connectKeeper;
		/// <summary>
		/// Makes ReadAndSetViewFlags run once, even though it is reached from both OnInitialized
		/// and SetUpAlObjCollection.
		/// </summary>
		private bool flagSet;
		private ALTool.Clients.ALInfoServiceClient aic;
		private System.Windows.Controls.ComboBoxItem examineComboItem;
		private System.Windows.Controls.ComboBoxItem examineOnComboItem;
		private bool disposed;
		private ALTool.Clients.SchedulerServiceClient schedulerClient = new ALTool.Clients.SchedulerServiceClient();
		/// <summary>
		/// Auto-refresh period in milliseconds: 30 seconds gives 30000.
		/// </summary>
		private readonly int refreshRate = (int)TimeSpan.FromSeconds(30.0).TotalMilliseconds;
		/// <summary>
		/// Created only after a successful licence check; it also serves as the lock object that
		/// keeps refreshes from overlapping.
		/// </summary>
		private Timer tmrAutorefresh;

		/// <summary>
		/// Logs the exception, then on the UI dispatcher shows it through the live window, if there
		/// is one, and shuts the application down. Invoke blocks the calling pool or timer thread
		/// until that is done, and any failure along the way is swallowed so the crash path itself
		/// never throws.
		/// </summary>
		public static void Crash(Exception ex)
		{
			try
			{
				AppMain.CloseSplashScreen();
				Trace.TraceError(string.Format("{0}", ex));
				System.Windows.Threading.Dispatcher currentDispatcher = System.Windows.Application.Current.Dispatcher;
				Action showAndShutdown = delegate
				{
					if (instance != null)
					{
						instance.ShowExceptionBox(ex);
					}
					System.Windows.Application.Current.Shutdown();
				};
				currentDispatcher.Invoke(showAndShutdown, new object[0]);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Picks the text and title first: an authorization fault gives the rights error if access
		/// was already checked and the startup licence text otherwise; any other exception shows
		/// its inner message if it has one. The box is owned by the visible update dialog or About
		/// form so it appears above that form; otherwise a native message box is used.
		/// </summary>
		private void ShowExceptionBox(Exception ex)
		{
			string text = (ex is FaultException<WebAuthorizationError>) ? (programAccessChecked ? ResStrings.MainWindow.RightsError : ResStrings.SecurityStrings.OnStartLicenseErrorText) : ((ex.InnerException == null) ? ex.Message : ex.InnerException.Message);
			string caption = (ex is FaultException<WebAuthorizationError>) ? ResStrings.MainWindow.RightsErrorTitle : ALTool.Properties.Resources.MakeSureServiceIsRunning;
			Action<System.Windows.Forms.Form> showBox = delegate(System.Windows.Forms.Form owner)
			{
				System.Windows.Forms.MessageBox.Show(owner, text, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			};
			if (updater != null && updater.LastUpdatesFoundDialog != null && updater.LastUpdatesFoundDialog.Visible)
			{
				showBox(updater.LastUpdatesFoundDialog);
				return;
			}
			AboutForm currentAboutForm = EllaVanLib.About.CurrentAboutForm;
			if (currentAboutForm != null && currentAboutForm.Visible)
			{
				showBox(currentAboutForm);
				return;
			}
			WinAPIMessageBox.Show(text, caption, MessageBoxTypes.ICONEXCLAMATION);
		}

		/// <summary>
		/// Tracing is set up in the static constructor, so it is ready before any instance code or
		/// Crash writes to it.
		/// </summary>
		static MainWindow()
		{
			TraceHelper.InitTracing();
		}

		/// <summary>
		/// Fills the static About dialog data from the assembly and the licence helper; lh must
		/// already be created and checked.
		/// </summary>
		public void FillAbout()
		{
			EllaVanLib.About.SetProductInfoByAssembly();
			EllaVanLib.About.productCode = "ale";
			EllaVanLib.About.iconImage = ALTool.Properties.Resources.ale.ToBitmap();
			EllaVanLib.About.SetProductTypeAndStatus(lh);
			EllaVanLib.About.SetUrlsDefault("ale");
			EllaVanLib.About.SetTechSupportDefault();
			EllaVanLib.About.bShowUpdSettingsBtn = true;
			EllaVanLib.About.SetCheckLicenseInfo(lh);
		}

		/// <summary>
		/// Makes sure the service is running, then waits for its settings endpoint to respond
		/// before any other client is used.
		/// </summary>
		private static void CheckService()
		{
			ServiceChecker serviceChecker = new ServiceChecker();
			serviceChecker.CheckService();
			using (SettingsClient settingsClient = new SettingsClient())
			{
				// This loop blocks until WasSetup answers without throwing, while the service may
				// still be starting. A failure is retried once a second; after a minute it is
				// thrown, and the constructor reports it.
				for (int attempt = 1; ; attempt++)
				{
					try
					{
						settingsClient.WasSetup();
						break;
					}
					catch
					{
						if (attempt == 60)
							throw;
						Thread.Sleep(1000);
					}
				}
			}
		}

		/// <summary>
		/// The order here matters: the service and access checks must pass before clients are
		/// built, SetUpAlObjCollection assigns aic before ConnectKeeper receives it, and the window
		/// is shown before the licence dialogs so they have an owner.
		/// </summary>
		public MainWindow()
		{
			try
			{
				MainWindow.instance = this;
				// Routes exceptions from any thread to Crash.
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomainUnhandledException);
				// Makes bindings format dates and numbers with the user's current culture instead
				// of the WPF default.
				FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
				this.InitializeComponent();
				MainWindow.CheckService();
				this.securityClient.CheckProgramAccess();
				this.programAccessChecked = true;
				Version version = Assembly.GetExecutingAssembly().GetName().Version;
				MainWindow.lh = new LicenseHelper("Account Lockout Examiner", ALTool.Properties.Resources.ProductName, new string[]
				{
					"ALE"
				}, false, true, version.Major, version.Minor);
				this.examinClient = new ALTool.Clients.ExaminationClient(this.schedulerClient, this.Dispatcher, this);
				this.tabs = new TabCollection(this.examinClient, this, this.tabControl);
				this.tabControl.Items.Clear();
				this.tabControl.ItemsSource = this.tabs;
				this.SetUpAlObjCollection();
				HasDetailsConverter.ExaminationClient = this.examinClient;
				this.connectKeeper = new ConnectKeeper(this.examinClient, this.aic);
				this.connectKeeper.Start();
				// Toggling Topmost around Show brings the window to the front once without keeping
				// it above other windows.
				this.Topmost = true;
				base.Show();
				this.Topmost = false;
				MainWindow.lh.CheckLicense();
				this.FillAbout();
				// A false result means the licence was refused and the window is already closing,
				// so none of the list, updater or timer setup happens.
				if (this.CheckLicense())
				{
					this.listViewAccounts.ItemsSource = this.alObjsCollection;
					this.updater = new Updater(EllaVanLib.About.title, EllaVanLib.About.productCode, EllaVanLib.About.version, "Account Lockout Examiner", true, this);
					this.StartUpdateIfNeeded();
					this.listViewDomainControllers.ItemsSource = new MonitoredServersCollection(this.listViewDomainControllers);
					// The first tick comes after one full period; the menu command restarts it
					// immediately.
					this.tmrAutorefresh = new Timer(delegate(object x)
					{
						this.StartRefreshing();
					}, null, this.refreshRate, this.refreshRate);
					using (SettingsClient settingsClient = new SettingsClient())
					{
						bool wasSetup = settingsClient.WasSetup();
						// On a service that has never been configured, the settings dialog opens
						// right away.
						if (!wasSetup)
						{
							this.MenuItemClickSettings(this, null);
						}
					}
					ICollectionView defaultView = CollectionViewSource.GetDefaultView(this.listViewAccounts.ItemsSource);
					// Sorts the account list by FullName through its default collection view,
					// leaving the collection itself unsorted.
					defaultView.SortDescriptions.Add(new SortDescription("FullName", ListSortDirection.Ascending));
					ClientEventRegister.Instance.GuiDispatcher = this.Dispatcher;
					// The GUI dispatcher is set before subscribing, so licence events are
					// delivered where CheckLicense can show windows.
					ClientEventRegister.Instance.LicenseException += new EventHandler<LicenseInfoEventArgs>(this.OnLicenseException);
				}
			}
			catch (FaultException<ALTool.ALService.LicenseInfo> ex)
			{
				Trace.TraceError(ex.ToString());
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
			}
		}

		/// <summary>
		/// The filter flags are read before loading, so the first load asks only for the locked or
		/// unlocked accounts the user chose to see.
		/// </summary>
		private void SetUpAlObjCollection()
		{
			this.ReadAndSetViewFlags();
			this.alObjsCollection = new ALObjsCollection(this);
			this.aic = new ALTool.Clients.ALInfoServiceClient(this.alObjsCollection, true);
			this.alObjsCollection.Provider = this.aic;
			this.aic.LoadAllObjects(this.menuItemLockedOut.IsChecked, this.menuItemNotLocked.IsChecked);
		}

		/// <summary>
		/// Sets up the Examine split button, window title and status icons, and loads the saved
		/// filter; whichever of this method and SetUpAlObjCollection calls ReadAndSetViewFlags
		/// first does the actual read.
		/// </summary>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			this.FillSplitButton();
			base.Title = ALTool.Properties.Resources.ProductName + " Console";
			this.imgLocked.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, default(Int32Rect), BitmapSizeOptions.FromEmptyOptions());
			this.imgNotLocked.Source = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, default(Int32Rect), BitmapSizeOptions.FromEmptyOptions());
			this.MenuItemAction.SubmenuOpened += new RoutedEventHandler(this.ActionSubmenuOpened);
			this.ReadAndSetViewFlags();
		}

		private static RegistryKey GetCurrentUserRegistryKey()
		{
			// CreateSubKey opens the per-user key, creating it if it is missing, with write
			// access, so the same call serves both reading and writing.
			return Registry.CurrentUser.CreateSubKey("Software\\EllaVan\\Account Lockout Examiner");
		}

		public void ReadAndSetViewFlags()
		{
			if (this.flagSet)
			{
				return;
			}
			this.flagSet = true;
			try
			{
				RegistryKey currentUserRegistryKey = MainWindow.GetCurrentUserRegistryKey();
				// A missing value defaults to 3, meaning showLocked and showNotLocked, so both
				// groups are shown. A value of another type makes the cast throw, which is only
				// traced, leaving the menu checks as declared.
				MainWindow.ViewFlags viewFlags = (MainWindow.ViewFlags)(int)currentUserRegistryKey.GetValue(viewFlagsValue, 3);
				this.menuItemLockedOut.IsChecked = ((viewFlags & MainWindow.ViewFlags.showLocked) == MainWindow.ViewFlags.showLocked);
				this.menuItemNotLocked.IsChecked = ((viewFlags & MainWindow.ViewFlags.showNotLocked) == MainWindow.ViewFlags.showNotLocked);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}

		private void WriteViewFlags()
		{
			try
			{
				RegistryKey currentUserRegistryKey = MainWindow.GetCurrentUserRegistryKey();
				// Starts from no bits: with both menus unchecked, 0 is stored, and on the next
				// read that hides both groups.
				MainWindow.ViewFlags viewFlags = (MainWindow.ViewFlags)0;
				if (this.menuItemLockedOut.IsChecked)
				{
					viewFlags |= MainWindow.ViewFlags.showLocked;
				}
				if (this.menuItemNotLocked.IsChecked)
				{
					viewFlags |= MainWindow.ViewFlags.showNotLocked;
				}
				currentUserRegistryKey.SetValue(viewFlagsValue, (int)viewFlags);
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}

		/// <summary>
		/// Recomputes command availability just before the Action menu opens, so its items match
		/// the current selection.
		/// </summary>
		private void ActionSubmenuOpened(object sender, RoutedEventArgs e)
		{
			this.ListViewAccountsSelectionChanged(sender, null);
		}

		/// <summary>
		/// Both controls start disabled until a selection enables them. The combo offers Examine
		/// and Examine on, and its items' Selected events start those actions.
		/// </summary>
		private void FillSplitButton()
		{
			this.examineButton.IsEnabled = false;
			this.examineComboBox.IsEnabled = false;
			this.examineButton.Content = ResStrings.MainWindow.ExamineButton;
			this.examineButton.Click += new RoutedEventHandler(this.SplitButtonExamineClick);
			this.examineComboBox.DropDownOpened += new EventHandler(this.ExamineComboBoxDropDownOpened);
			this.examineComboItem = this.CreateComboBoxItem(ResStrings.MainWindow.Examine, false);
			this.examineOnComboItem = this.CreateComboBoxItem(ResStrings.MainWindow.ExamineOn, false);
			this.examineComboItem.Selected += new RoutedEventHandler(this.ButtonExamineClick);
			this.examineOnComboItem.Selected += new RoutedEventHandler(this.ButtonExamineOnClick);
		}

		private System.Windows.Controls.ComboBoxItem CreateComboBoxItem(string header, bool isEnabled)
		{
			System.Windows.Controls.ComboBoxItem comboBoxItem = new System.Windows.Controls.ComboBoxItem
			{
				Content = header,
				IsEnabled = isEnabled
			};
			this.examineComboBox.Items.Add(comboBoxItem);
			return comboBoxItem;
		}

		/// <summary>
		/// Clears the selection each time the list opens, so choosing the same item again still
		/// raises Selected.
		/// </summary>
		private void ExamineComboBoxDropDownOpened(object sender, EventArgs e)
		{
			this.examineComboBox.SelectedIndex = -1;
		}

		/// <summary>
		/// The lock is taken on the collection so a pool-thread update cannot change it mid-query.
		/// An unknown SID gives false. Otherwise the result is true only when some entry with that
		/// SID has a workstation and the first match is not already being examined.
		/// </summary>
		internal bool IsExamineAvailable(string sid)
		{
			bool result;
			lock (this.alObjsCollection)
			{
				ALObjData alObj = this.alObjsCollection.FirstOrDefault((ALObjData x) => x.Sid == sid);
				if (alObj == null)
				{
					result = false;
				}
				else
				{
					result = (this.alObjsCollection.Any((ALObjData x) => x.Sid == sid && !string.IsNullOrEmpty(x.Workstation)) && !this.ExaminingNow(alObj));
				}
			}
			return result;
		}

		/// <summary>
		/// True when any entry with the SID is locked out.
		/// </summary>
		internal bool IsUnlockAvailable(string sid)
		{
			bool result;
			lock (this.alObjsCollection)
			{
				// A null state counts as not locked.
				result = this.alObjsCollection.Any((ALObjData x) => x.Sid == sid && x.IsLockedOut == true);
			}
			return result;
		}

		/// <summary>
		/// Invoke keeps the caller waiting until the tabs have handled the change on the UI thread.
		/// </summary>
		internal void ALObjChanged(string sid)
		{
			base.Dispatcher.Invoke(new Action(delegate
			{
				this.tabs.OnALObjChanged(sid);
			}), new object[0]);
		}

		/// <summary>
		/// Starts an update check only when none is running and the IgnoreNeverRemind condition
		/// holds.
		/// </summary>
		private void StartUpdateIfNeeded()
		{
			if (!this.updater.IsUpdateRunning && this.updater.IgnoreNeverRemind)
			{
				this.updater.StartUpdate(MainWindow.lh, false);
			}
		}

		/// <summary>
		/// Shows the licence dialogs in order: expired notice, licence window for evaluation or
		/// expired licences, user-count warning, and support expiry. It returns false only when the
		/// licence window ends without a result; in that case licence events are turned off so this
		/// dialog does not reopen, and the window closes.
		/// </summary>
		private bool CheckLicense()
		{
			bool result;
			using (LicenseClient licenseClient = new LicenseClient())
			{
				ALTool.ALService.LicenseInfo license = licenseClient.GetLicense();
				if (!license.IsLicenseOk)
				{
					System.Windows.MessageBox.Show(this, ResStrings.LicenseStrings.LicenseExpired, ResStrings.LicenseStrings.OrderTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				if (license.IsEval || !license.IsLicenseOk)
				{
					LicenseWindow licenseWindow = new LicenseWindow(licenseClient, license, license.IsLicenseOk);
					licenseWindow.Owner = this;
					licenseWindow.ShowDialog();
					if (!licenseWindow.Result)
					{
						System.Windows.MessageBox.Show(this, ResStrings.LicenseStrings.MissingLicense, ResStrings.LicenseStrings.OrderTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
						ClientEventRegister.Instance.RaiseLicenseExceptions = false;
						base.Close();
						result = false;
						return result;
					}
				}
				// The user-count warning appears only for a valid, non-evaluation licence; for
				// example, 12 active users on a 10-user licence shows it.
				if (license.ActiveUsers > license.Count && license.IsLicenseOk && !license.IsEval)
				{
					System.Windows.MessageBox.Show(this, ResStrings.LicenseStrings.UsersOverflow, ResStrings.LicenseStrings.OrderTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
				if (license.SupportExpires)
				{
					new SupportExpiresWindow
					{
						Owner = this
					}.ShowDialog();
				}
			}
			result = true;
			return result;
		}

		/// <summary>
		/// Licence faults reported by the service re-run the full dialog sequence.
		/// </summary>
		private void OnLicenseException(object sender, LicenseInfoEventArgs e)
		{
			this.CheckLicense();
		}

		private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Trace.TraceError("Unhandled exception:\n{0}\n{1}", new object[]
			{
				sender,
				e.ExceptionObject
			});
			// A thrown object that is not an Exception reaches Crash as null.
			MainWindow.Crash(e.ExceptionObject as Exception);
		}

		private void MenuItemClickExit(object sender, RoutedEventArgs e)
		{
			try
			{
				base.Close();
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
			}
		}

		/// <summary>
		/// The access check comes first, so a user without rights gets the rights message before
		/// any settings window opens. An unreachable service is reported without closing the
		/// application, and other errors go to Crash.
		/// </summary>
		private void MenuItemClickSettings(object sender, RoutedEventArgs e)
		{
			try
			{
				this.securityClient.CheckSettingsAccess();
				WindowSettings windowSettings = new WindowSettings
				{
					Owner = this
				};
				windowSettings.ShowDialog();
				if (windowSettings.MonitoredObjects == null)
				{
					return;
				}
			}
			catch (FaultException<WebAuthorizationError>)
			{
				System.Windows.MessageBox.Show(ResStrings.MainWindow.RightsError, ResStrings.MainWindow.RightsErrorTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			catch (EndpointNotFoundException ex)
			{
				this.ReportServiceUnavailable(ex);
				return;
			}
			catch (NullReferenceException ex)
			{
				Trace.TraceWarning(ex.ToString());
				return;
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
				return;
			}
		}

		/// <summary>
		/// Due time 0 fires a refresh at once, and the next ones follow every refreshRate.
		/// </summary>
		private void MenuItemAutoRefreshClick(object sender, RoutedEventArgs e)
		{
			try
			{
				this.tmrAutorefresh.Change(0, this.refreshRate);
			}
			catch (EndpointNotFoundException ex)
			{
				this.ReportServiceUnavailable(ex);
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
			}
		}

		/// <summary>
		/// The picker runs on the UI thread; each chosen user is then added by LDAP path on a pool
		/// thread. A service fault stops the remaining adds and shows one error box on the GUI
		/// thread.
		/// </summary>
		private void ButtonAddFindClick(object sender, RoutedEventArgs e)
		{
			try
			{
				DirectoryObjectPickerDialog dopd = new DirectoryObjectPickerDialog
				{
					AllowedObjectTypes = ObjectTypes.Users,
					DefaultLocations = Locations.JoinedDomain,
					MultiSelect = true
				};
				if (dopd.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
				{
					ThreadPool.QueueUserWorkItem(delegate(object x)
					{
						try
						{
							dopd.SelectedObjects.ToList<DirectoryObject>().ForEach(delegate(DirectoryObject obj)
							{
								this.aic.AddALObjByLDAPPath(obj.Path);
							});
						}
						catch (FaultException)
						{
							string title = ResStrings.MainWindow.LDAPPathErrorTitle;
							string body = ResStrings.MainWindow.LDAPPathErrorText;
							AppMain.InvokeInGuiThread(() => System.Windows.MessageBox.Show(body, title, MessageBoxButton.OK, MessageBoxImage.Hand));
						}
					});
				}
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
			}
		}

		private void ButtonRemoveClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// SIDs are copied on the UI thread, because the selection is UI state and the
				// query is lazy, before the removals run on a pool thread.
				List<string> objectsToRemove = (from x in this.GetCurrentTabAlObjects()
				select x.Sid).ToList<string>();
				ThreadPool.QueueUserWorkItem(delegate(object o)
				{
					objectsToRemove.ForEach(delegate(string sid)
					{
						this.aic.RemoveALObj(sid);
					});
				});
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
			}
		}

		/// <summary>
		/// Called from an examine control, it acts on every control showing the same SID; otherwise
		/// it acts on the current tab's selection. Each target gets an Unlock task and its examine
		/// tab is shown.
		/// </summary>
		internal void ButtonUnlockClick(object sender, RoutedEventArgs e)
		{
			IEnumerable<ALObjData> targets = (sender is ExamineControl) ? ((from x in this.tabs.GetControlsBySid((sender as ExamineControl).AlObj.Sid)
			select x.AlObj).ToList<ALObjData>()) : this.GetCurrentTabAlObjects();
			foreach (ALObjData current in targets)
			{
				this.schedulerClient.AddTask(TaskTypes.Unlock, current.Sid, null);
				this.tabs.ActivateExamineControl(current);
				this.tabs.SwitchToUser(current.Sid);
			}
		}

		/// <summary>
		/// Opens one reset dialog per target. On OK, the password reset is queued first, then the
		/// optional unlock and the must-change-at-next-logon tasks in that order. Cancelling one
		/// dialog only skips that account.
		/// </summary>
		internal void ButtonResetPasswordClick(object sender, RoutedEventArgs e)
		{
			IEnumerable<ALObjData> targets = (sender is ExamineControl) ? ((from x in this.tabs.GetControlsBySid((sender as ExamineControl).AlObj.Sid)
			select x.AlObj).ToList<ALObjData>()) : this.GetCurrentTabAlObjects();
			foreach (ALObjData current in targets)
			{
				ClassRPParams classRPParams;
				string fullName = current.FullName;
				bool? isLockedOut = current.IsLockedOut;
				bool? dialogResult = new WindowResetPassword(out classRPParams, fullName, isLockedOut == true)
				{
					Owner = this
				}.ShowDialog();
				if (dialogResult == true)
				{
					this.schedulerClient.AddTask(TaskTypes.PasswordReset, current.Sid, classRPParams.Password);
					if (classRPParams.Unlock)
					{
						this.schedulerClient.AddTask(TaskTypes.Unlock, current.Sid, null);
					}
					if (classRPParams.ExpirePassword)
					{
						this.schedulerClient.AddTask(TaskTypes.NextLogonPwdReset, current.Sid, null);
					}
					this.tabs.ActivateExamineControl(current);
					this.tabs.SwitchToUser(current.Sid);
				}
			}
		}

		private void MenuItemRefreshClick(object sender, RoutedEventArgs e)
		{
			this.StartRefreshing();
		}

		/// <summary>
		/// A failure to open the page is traced and its message shown to the user.
		/// </summary>
		private void SupportClick(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start("http://www.vendor.example/support.html");
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
				System.Windows.MessageBox.Show(ex.Message, ALTool.Properties.Resources.MakeSureServiceIsRunning);
			}
		}

		/// <summary>
		/// When the About dialog returns OK, an update check may start.
		/// </summary>
		private void AboutClick(object sender, RoutedEventArgs e)
		{
			if (new AboutForm
			{
				btnChangeLicense = 
				{
					Enabled = true
				}
			}.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				this.StartUpdateIfNeeded();
			}
		}

		private static bool IsItemSelected(ALObjData item, IEnumerable<ALObjData> selectedItems)
		{
			// SIDs are compared case-insensitively.
			return selectedItems.Any((ALObjData selItem) => string.Compare(item.Sid, selItem.Sid, true) == 0);
		}

		/// <summary>
		/// Logs the message and stack, then tells the user to check that the service is running,
		/// without closing the application.
		/// </summary>
		private void ReportServiceUnavailable(Exception ex)
		{
			Trace.TraceError(string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
			System.Windows.MessageBox.Show(this, ex.Message, ALTool.Properties.Resources.MakeSureServiceIsRunning);
		}

		/// <summary>
		/// Details are dropped from both the tabs and the examination client, so neither keeps
		/// showing stale results.
		/// </summary>
		internal void RemoveDetails(string sid)
		{
			this.tabs.RemoveDetails(sid);
			this.examinClient.RemoveDetails(sid);
		}

		/// <summary>
		/// Double-clicking a row opens its examine tab only when the examination client already has
		/// details for that account; errors are only traced.
		/// </summary>
		private void AlObjItemDoubleClick(object sender, EventArgs args)
		{
			try
			{
				System.Windows.Controls.ListViewItem listViewItem = sender as System.Windows.Controls.ListViewItem;
				if (listViewItem != null)
				{
					ALObjData alObj = listViewItem.DataContext as ALObjData;
					if (alObj != null && this.examinClient.HasDetails(alObj))
					{
						this.tabs.ActivateExamineControl(alObj);
						this.tabs.SwitchToUser(alObj.Sid);
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}

		/// <summary>
		/// Recomputes all command states from the current selection. Examine needs a workstation
		/// and no examination in progress, Examine on needs no examination in progress, and Details
		/// needs stored details.
		/// </summary>
		internal void ListViewAccountsSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			this.examineComboBox.IsEnabled = (this.listViewAccounts.SelectedItems.Count != 0);
			List<ALObjData> examinable = this.ObjectsToExamine.ToList<ALObjData>();
			List<ALObjData> withDetails = this.ObjectsToDetails.ToList<ALObjData>();
			List<ALObjData> examinableOn = (from x in this.GetCurrentTabAlObjects()
			where !this.ExaminingNow(x)
			select x).ToList<ALObjData>();
			this.examineComboItem.IsEnabled = (examinable.Count != 0);
			this.examineOnComboItem.IsEnabled = (examinableOn.Count != 0);
			this.examineButton.IsEnabled = (this.examineComboItem.IsEnabled || this.examineOnComboItem.IsEnabled);
			this.menuItemViewDetails.IsEnabled = (this.menuItemDetails.IsEnabled = (this.detailsButton.IsEnabled = (withDetails.Count != 0)));
			List<ALObjData> selected = this.listViewAccounts.SelectedItems.Cast<ALObjData>().ToList<ALObjData>();
			this.menuItemExamine.IsEnabled = this.examineComboItem.IsEnabled;
			this.menuItemUnlock.IsEnabled = selected.Any((ALObjData x) => x.IsLockedOut == true);
			bool anySelected = this.listViewAccounts.SelectedItems.Count != 0;
			this.menuItemResetPwd.IsEnabled = anySelected;
			this.buttonUnlock.IsEnabled = anySelected;
			this.buttonRemove.IsEnabled = anySelected;
			this.buttonResetPassword.IsEnabled = anySelected;
			this.menuItemExamineOn.IsEnabled = (examinableOn.Count != 0);
			// Remove stays disabled on examine tabs.
			this.menuItemRemove.IsEnabled = (anySelected && !(this.tabControl.SelectedItem is ExamineTabItem));
			// With a selection containing no locked accounts, the unlock button set enabled above
			// is turned back off.
			if (anySelected && !this.listViewAccounts.SelectedItems.Cast<ALObjData>().Any((ALObjData x) => x.IsLockedOut == true))
			{
				this.buttonUnlock.IsEnabled = false;
			}
		}

		/// <summary>
		/// With no users, every Any is false, so Details, Examine and Unlock are all disabled.
		/// </summary>
		private void SetMenuItemsAvailability(IEnumerable<ALObjData> selectedUsers)
		{
			this.menuItemDetails.IsEnabled = (this.menuItemViewDetails.IsEnabled = selectedUsers.Any(new Func<ALObjData, bool>(this.examinClient.HasDetails)));
			this.menuItemExamine.IsEnabled = selectedUsers.Any((ALObjData x) => 0 != x.LockoutsCount);
			this.menuItemUnlock.IsEnabled = selectedUsers.Any((ALObjData x) => x.IsLockedOut == true);
		}

		public void StartRefreshing()
		{
			ThreadPool.QueueUserWorkItem(delegate(object x)
			{
				this.DoRefresh();
			});
		}

		/// <summary>
		/// TryEnter drops the refresh when another one holds the timer lock, so timer ticks and F5
		/// presses never stack up.
		/// </summary>
		private void DoRefresh()
		{
			if (!Monitor.TryEnter(this.tmrAutorefresh))
			{
				return;
			}
			try
			{
				// Monitor is reentrant, so this lock on the same timer object succeeds on the
				// thread that already holds it.
				lock (this.tmrAutorefresh)
				{
					this.aic.SubscribeOnALInfo();
				}
			}
			catch (Exception ex)
			{
				MainWindow.Crash(ex);
			}
			finally
			{
				Monitor.Exit(this.tmrAutorefresh);
			}
		}

		/// <summary>
		/// F1 opens help and F5 refreshes; other keys are ignored.
		/// </summary>
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			Key key = e.Key;
			if (key != Key.F1)
			{
				if (key == Key.F5)
				{
					this.StartRefreshing();
				}
			}
			else
			{
				MainWindow.ShowHelp();
			}
		}

		/// <summary>
		/// WaitForObject is set on every control before any examination starts. An empty computer
		/// name calls the parameterless Examine; otherwise each account is examined on that
		/// computer. Afterwards the last tab is selected.
		/// </summary>
		private void Examine(string compName, IEnumerable<ALObjData> objs)
		{
			List<ExamineControl> controls = (from x in objs
			select this.tabs.ActivateExamineControl(x)).ToList<ExamineControl>();
			controls.ForEach(delegate(ExamineControl x)
			{
				x.WaitForObject = true;
			});
			if (string.IsNullOrEmpty(compName))
			{
				controls.ForEach(delegate(ExamineControl x)
				{
					x.Examine();
				});
			}
			else
			{
				controls.ForEach(delegate(ExamineControl x)
				{
					x.Examine(compName);
				});
			}
			this.tabControl.SelectedItem = this.tabs.LastItem;
		}

		/// <summary>
		/// On an examine tab, the target is that tab's single account; on the main tab it is the
		/// list selection, a lazy cast that is re-evaluated on every enumeration.
		/// </summary>
		private IEnumerable<ALObjData> GetCurrentTabAlObjects()
		{
			if (this.tabControl.SelectedItem is ExamineTabItem)
			{
				return new ALObjData[]
				{
					(this.tabControl.SelectedItem as ExamineTabItem).AlObj
				};
			}
			return this.listViewAccounts.SelectedItems.Cast<ALObjData>();
		}

		/// <summary>
		/// Counts an account as busy if its current operation text contains the substring "Exam",
		/// which is case-sensitive, or if the client is examining its SID.
		/// </summary>
		public bool ExaminingNow(ALObjData x)
		{
			return (x.CurrentOperation != null && x.CurrentOperation.Contains("Exam")) || this.examinClient.IsExaminingUser(x.Sid);
		}

		private IEnumerable<ALObjData> ObjectsToExamine
		{
			get
			{
				return from x in this.GetCurrentTabAlObjects()
				where !string.IsNullOrEmpty(x.Workstation)
				where !this.ExaminingNow(x)
				select x;
			}
		}

		private IEnumerable<ALObjData> ObjectsToDetails
		{
			get
			{
				return from x in this.GetCurrentTabAlObjects()
				where this.examinClient.HasDetails(x)
				select x;
			}
		}

		/// <summary>
		/// Accounts with a known workstation are examined directly; accounts without one that are
		/// not already being examined then get the Examine on prompt.
		/// </summary>
		private void ButtonExamineClick(object sender, RoutedEventArgs e)
		{
			this.Examine("", this.ObjectsToExamine);
			List<ALObjData> withoutWorkstation = (from x in this.GetCurrentTabAlObjects()
			where string.IsNullOrEmpty(x.Workstation)
			where !this.ExaminingNow(x)
			select x).ToList<ALObjData>();
			if (withoutWorkstation.Count != 0)
			{
				this.AskExamineOnForObjects(withoutWorkstation);
			}
		}

		/// <summary>
		/// Asks for a computer name for each account in turn; cancelling any prompt stops the rest
		/// of the queue.
		/// </summary>
		private void AskExamineOnForObjects(IEnumerable<ALObjData> objs)
		{
			foreach (ALObjData current in objs)
			{
				ExamineOnWindow examineOnWindow = new ExamineOnWindow(current.FullName)
				{
					Owner = this,
					WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
				};
				bool? dialogResult = examineOnWindow.ShowDialog();
				if (dialogResult != true)
				{
					break;
				}
				string compName = examineOnWindow.Result;
				this.Examine(compName, new ALObjData[]
				{
					current
				});
			}
		}

		private void ButtonExamineOnClick(object sender, RoutedEventArgs e)
		{
			this.AskExamineOnForObjects(this.GetCurrentTabAlObjects());
		}

		/// <summary>
		/// The split button runs plain Examine when that is possible and falls back to Examine on
		/// otherwise.
		/// </summary>
		private void SplitButtonExamineClick(object sender, RoutedEventArgs e)
		{
			if (this.examineComboItem.IsEnabled)
			{
				this.ButtonExamineClick(sender, e);
				return;
			}
			if (this.examineOnComboItem.IsEnabled)
			{
				this.ButtonExamineOnClick(sender, e);
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The finalizer passes false, so it only marks the instance disposed.
		/// </summary>
		~MainWindow()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Disposing on close stops the connection keeper and releases the application mutex before
		/// the window goes away.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			this.Dispose(true);
			base.OnClosing(e);
		}

		/// <summary>
		/// Cleanup runs once; failures while stopping are swallowed so closing still finishes.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					try
					{
						this.connectKeeper.Stop();
						AppMain.DisposeMutex();
					}
					catch
					{
					}
				}
				this.disposed = true;
			}
		}

		private void ButtonContextViewDetailsClick(object sender, RoutedEventArgs e)
		{
			this.ButtonDetailsClick(sender, e);
		}

		private void ButtonDetailsClick(object sender, RoutedEventArgs e)
		{
			(from x in this.ObjectsToDetails
			select this.tabs.ActivateExamineControl(x)).ToList<ExamineControl>();
			if (!this.tabControl.Items.Contains(this.tabs.LastItem))
			{
				this.tabControl.Items.Add(this.tabs.LastItem);
			}
			this.tabControl.SelectedItem = this.tabs.LastItem;
		}

		internal void SwitchTabToMain()
		{
			this.tabControl.SelectedIndex = 0;
		}

		/// <summary>
		/// Walks left from the current tab to the nearest visible one, but never checks index 0.
		/// For example, from index 3 it checks 2 and then 1, and if neither is visible it falls
		/// back to the main tab at 0.
		/// </summary>
		internal void SwitchToPreviousTab(TabItem currentTab)
		{
			for (int i = this.tabControl.Items.IndexOf(currentTab); i > 1; i--)
			{
				if ((this.tabControl.Items[i - 1] as TabItem).Visibility == Visibility.Visible)
				{
					this.tabControl.SelectedIndex = i - 1;
					return;
				}
			}
			this.SwitchTabToMain();
		}

		/// <summary>
		/// Opens the link with the shell and marks the event handled, so the hyperlink does not
		/// navigate on its own.
		/// </summary>
		private void HyperlinkRequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
			e.Handled = true;
		}

		/// <summary>
		/// Removes now-hidden accounts from the local collection at once so the list updates
		/// immediately, then reloads on a pool thread with the new filters and saves them. The two
		/// bool copies capture the menu states for the pool thread.
		/// </summary>
		private void MenuItemChangeFilter(object sender, RoutedEventArgs e)
		{
			bool locked = this.menuItemLockedOut.IsChecked;
			bool notLocked = this.menuItemNotLocked.IsChecked;
			if (!locked)
			{
				(from x in this.alObjsCollection
				where x.IsLockedOut == true
				select x).ToList<ALObjData>().ForEach(delegate(ALObjData x)
				{
					this.alObjsCollection.Remove(x);
				});
			}
			if (!notLocked)
			{
				(from x in this.alObjsCollection
				where x.IsLockedOut != true
				select x).ToList<ALObjData>().ForEach(delegate(ALObjData x)
				{
					this.alObjsCollection.Remove(x);
				});
			}
			ThreadPool.QueueUserWorkItem(delegate(object o)
			{
				this.aic.LoadAllObjects(locked, notLocked);
			});
			this.WriteViewFlags();
		}

		private void MenuItemShowLogClick(object sender, RoutedEventArgs e)
		{
			MainWindow.ShowLog();
		}

		private void MenuItemHelp(object sender, RoutedEventArgs e)
		{
			MainWindow.ShowHelp();
		}

		/// <summary>
		/// The log path is relative to the working directory; an empty file is created first so the
		/// shell has something to open with its associated program. Failures are only traced.
		/// </summary>
		internal static void ShowLog()
		{
			try
			{
				if (!File.Exists("userlog.log"))
				{
					File.WriteAllText("userlog.log", "");
				}
				Process.Start(new ProcessStartInfo("userlog.log"));
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}

		/// <summary>
		/// Opens the quick-start guide in the browser; failures are only traced.
		/// </summary>
		internal static void ShowHelp()
		{
			try
			{
				Process.Start("http://www.vendor.example/pdfviewer.html?product=ale&type=QuickStart");
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}

		/// <summary>
		/// The splash screen closes once the window has finished loading.
		/// </summary>
		private void OnWindowLoaded(object sender, RoutedEventArgs e)
		{
			AppMain.CloseSplashScreen();
		}

		/// <summary>
		/// Command states first follow any examine tab just selected. When the main tab is
		/// selected, they are recomputed from the list selection, which replaces that result.
		/// </summary>
		private void TabControlSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			this.SetMenuItemsAvailability(from x in e.AddedItems.OfType<ExamineTabItem>()
			select x.AlObj);
			if (this.tabControl.SelectedItem == this.MainTab)
			{
				this.ListViewAccountsSelectionChanged(this, null);
			}
		}

		/// <summary>
		/// Bit values stored in the registry: 1 shows locked accounts and 2 shows unlocked ones, so
		/// 3 shows both.
		/// </summary>
		[Flags]
		private enum ViewFlags
		{
			showLocked = 1,
			showNotLocked = 2
		}
	}
}
