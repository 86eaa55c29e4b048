/*
 * A view model for the remote-control mail settings that a WPF form edits in one of two modes:
 * POP3, or MAPI (sent to the service as MSExchange). The pop3Selected field alone picks the mode;
 * MapiSelected and both visibility properties are derived from it. Each Check method passes when
 * remote control is disabled or when its field belongs to the inactive mode. The WPF indexer,
 * IsModelCorrect and GetErrorMessage all reuse those checks. Implicit conversions map this model
 * to and from the service's settings object.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.Windows;
using ALTool.ALService;
using ResStrings;

namespace ALTool
{
	using ServiceRemoteControlSettings = ALService.RemoteControlSettings;

	internal class RemoteControlSettings : INotifyPropertyChanged, IDataErrorInfo
	{
		private bool isEnabled;
		private string passCode;
		private string confirmPassCode;
		private string password;
		private string confirmPassword;
		private string pop3Server;
		private string mapiServer;
		private int port;
		private string pop3Account;
		private string mapiAccount;
		private bool pop3Selected;
		private Visibility pop3Visibility;
		private Visibility mapiVisibility;

		/// <summary>
		/// Update re-raises notifications for the active mode's fields, so WPF asks the indexer
		/// again and adds or clears validation errors after IsEnabled or the mode changes.
		/// </summary>
		public void Update()
		{
			if (IsEnabled)
			{
				if (MapiSelected)
				{
					Notify("MapiServer");
					Notify("MapiAccount");
				}
				else
				{
					Notify("Port");
					Notify("Pop3Account");
					Notify("Pop3Server");
				}
			}
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled = value; Notify("IsEnabled"); Update(); }
		}


		public string PassCode
		{
			get { return passCode; }
			// A new pass code makes WPF validate ConfirmPassCode again, so a mismatch shows or
			// clears at once. Password below works the same way.
			set { passCode = value; Notify("PassCode"); Notify("ConfirmPassCode"); }
		}

		public string ConfirmPassCode
		{
			get { return confirmPassCode; }
			set { confirmPassCode = value; Notify("ConfirmPassCode"); }
		}

		public string Password
		{
			get { return password; }
			set { password = value; Notify("Password"); Notify("ConfirmPassword"); }
		}

		public string ConfirmPassword
		{
			get { return confirmPassword; }
			set { confirmPassword = value; Notify("ConfirmPassword"); }
		}

		public string Pop3Server
		{
			get { return pop3Server; }
			set { pop3Server = value; Notify("Pop3Server"); }
		}

		public string MapiServer
		{
			get { return mapiServer; }
			set { mapiServer = value; Notify("MapiServer"); }
		}

		public int Port
		{
			get { return port; }
			set { port = value; Notify("Port"); }
		}

		public string Pop3Account
		{
			get { return pop3Account; }
			set { pop3Account = value; Notify("Pop3Account"); }
		}

		public string MapiAccount
		{
			get { return mapiAccount; }
			set { mapiAccount = value; Notify("MapiAccount"); }
		}

		public bool Pop3Selected
		{
			get { return pop3Selected; }
			// Setting the mode flips both visibilities in opposite directions and also notifies
			// MapiSelected, because MapiSelected has no field of its own.
			set { pop3Selected = value; Pop3Visibility = pop3Selected ? Visibility.Visible : Visibility.Collapsed; MapiVisibility = pop3Selected ? Visibility.Collapsed : Visibility.Visible; Notify("Pop3Selected"); Notify("MapiSelected"); Update(); }
		}

		public bool MapiSelected
		{
			get { return !pop3Selected; }
			set { Pop3Selected = !value; }
		}

		public Visibility Pop3Visibility
		{
			get { return pop3Visibility; }
			private set { pop3Visibility = value; Notify("Pop3Visibility"); }
		}

		public Visibility MapiVisibility
		{
			get { return mapiVisibility; }
			private set { mapiVisibility = value; Notify("MapiVisibility"); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void Notify(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		private bool CheckPort()
		{
			// The port only matters in POP3 mode. Values 1 through 65535 pass, so 0 or 70000 fail.
			return !IsEnabled || !Pop3Selected || (Port > 0 && Port < 65536);
		}

		private bool CheckPasscode()
		{
			return !IsEnabled || (PassCode == ConfirmPassCode);
		}

		private bool CheckPassword()
		{
			// Only POP3 carries a password; the MAPI mode skips this check.
			return !IsEnabled || (!Pop3Selected || Password == ConfirmPassword);
		}

		private bool CheckMapiServer()
		{
			return !IsEnabled || !MapiSelected || !String.IsNullOrEmpty(MapiServer);
		}

		private bool CheckMapiAccount()
		{
			return !IsEnabled || !MapiSelected || !String.IsNullOrEmpty(MapiAccount);
		}

		private bool CheckPop3Account()
		{
			return !IsEnabled || !Pop3Selected || !String.IsNullOrEmpty(Pop3Account);
		}

		private bool CheckPop3Server()
		{
			return !IsEnabled || !Pop3Selected || !String.IsNullOrEmpty(Pop3Server);
		}

		/// <summary>
		/// GetErrorMessage returns the message for the first failed check in a fixed order:
		/// passwords, then server, port, POP3 account and mailbox. For example, a mismatched pass
		/// code together with an empty server yields PasswordMatchError. When every check passes it
		/// still returns WrongSettings. The postfix is added only when isOnRemoteControl is false.
		/// </summary>
		public string GetErrorMessage(bool isOnRemoteControl)
		{
			string postfix = isOnRemoteControl ? "" : RemoteControlStrings.RemoteControlAddition;
			if (!CheckPasscode() || !CheckPassword())
				return RemoteControlStrings.PasswordMatchError + postfix;
			else if (!CheckMapiServer() || !CheckPop3Server())
				return RemoteControlStrings.ServerNameError + postfix;
			else if (!CheckPort())
				return RemoteControlStrings.PortNumberError + postfix;
			else if (!CheckPop3Account())
				return RemoteControlStrings.Pop3AccountError + postfix;
			else if (!CheckMapiAccount())
				return RemoteControlStrings.MailBoxError + postfix;
			else
				return RemoteControlStrings.WrongSettings + postfix;
		}

		public bool IsModelCorrect()
		{
			// The outer IsEnabled test repeats the test inside each check, so a disabled model is
			// always correct.
			return !IsEnabled || (CheckPort() && CheckPasscode() && CheckPassword() && CheckMapiAccount()
									     && CheckMapiServer() && CheckPop3Account() && CheckPop3Server());
		}

		#region IDataErrorInfo Members

		/// <summary>
		/// No object-level error is reported; all validation is per property through the indexer.
		/// </summary>
		public string Error { get { return null; } }

		public RemoteControlSettings()
		{
			// The port starts at 110, the standard POP3 port.
			Port = 110;
		}

		/// <summary>
		/// WPF calls the indexer for each bound property that has validation enabled. A null result
		/// means the value is valid, and names not listed here never report an error.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				if (columnName.Equals("Port") && !CheckPort())
					return "Wrong port";
				else if (columnName.Equals("ConfirmPassword") && !CheckPassword())
					return "Password mismatch";
				else if (columnName.Equals("ConfirmPassCode") && !CheckPasscode())
					return "Pass code mismatch";
				else if (columnName.Equals("MapiAccount") && !CheckMapiAccount())
					return "Account is empty";
				else if (columnName.Equals("MapiServer") && !CheckMapiServer())
					return "Server is empty";
				else if (columnName.Equals("Pop3Account") && !CheckPop3Account())
					return "Account is empty";
				else if (columnName.Equals("Pop3Server") && !CheckPop3Server())
					return "Server is empty";
				return null;
			}
		}

		#endregion

		public static implicit operator RemoteControlSettings(ServiceRemoteControlSettings serviceSettings)
		{
			// MSExchange maps to MAPI mode, and any other protocol is treated as POP3. Both
			// confirmation fields are filled from the same service value, so loaded settings pass
			// the mismatch checks.
			if(serviceSettings.Type == ALService.Protocol.MSExchange)
				return new RemoteControlSettings()
				{
					IsEnabled = serviceSettings.IsEnabled,
					PassCode = serviceSettings.ConfirmationPassword,
					ConfirmPassCode = serviceSettings.ConfirmationPassword,
					MapiSelected = true,
					MapiAccount = serviceSettings.Account,
					MapiServer = serviceSettings.ServerAddress
				};
			return new RemoteControlSettings()
			{
				IsEnabled = serviceSettings.IsEnabled,
				PassCode = serviceSettings.ConfirmationPassword,
				ConfirmPassCode = serviceSettings.ConfirmationPassword,
				Pop3Account = serviceSettings.Account,
				Pop3Server = serviceSettings.ServerAddress,
				Password = serviceSettings.Password,
				ConfirmPassword = serviceSettings.Password,
				Port = serviceSettings.Port,
				Pop3Selected = true
			};
		}

		public static implicit operator ServiceRemoteControlSettings(RemoteControlSettings clientSettings)
		{
			// When remote control is disabled, only IsEnabled is sent, and every other field keeps
			// its default.
			var result = new ServiceRemoteControlSettings { IsEnabled = clientSettings.IsEnabled };
			if (!clientSettings.IsEnabled)
				return result;
			result.ConfirmationPassword = clientSettings.PassCode;
			if(clientSettings.MapiSelected)
			{
				result.Account = clientSettings.MapiAccount;
				result.ServerAddress = clientSettings.MapiServer;
				result.Type = ALService.Protocol.MSExchange;
			}
			else if(clientSettings.Pop3Selected)
			{
				result.Account = clientSettings.Pop3Account;
				result.ServerAddress = clientSettings.Pop3Server;
				result.Type = ALService.Protocol.POP3;
				result.Port = clientSettings.Port;
				result.Password = clientSettings.Password;
			}
			return result;
		}
	}
}
