/*
 * A modal license-entry dialog that sends the company, user count and code typed by the user to
 * the LicenseClient, then reads the license back to check it. Result becomes true only when the
 * stored license is valid and is not an evaluation license.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using ALTool.Clients;
using ResStrings;

namespace ALTool.LicenseWindows
{
	/// <summary>
	/// Interaction logic for EnterLicenseWindow.xaml
	/// </summary>
	public partial class EnterLicenseWindow
	{
		private readonly LicenseClient client;
		/// <summary>
		/// True if license is installed, false in all other cases
		/// </summary>
		public bool Result { get; private set; }

		internal EnterLicenseWindow(LicenseClient client)
		{
			InitializeComponent();
			this.client = client;
			Result = false;
			companyTextBox.Focus();
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
		}

		private void OkButtonClick(object sender, RoutedEventArgs e)
		{
			try
			{
				// The three texts go to the client as typed, with no parsing or checks here, so
				// any format problem surfaces as an exception in the catch below.
				client.EnterLicense(companyTextBox.Text, usersCountTextBox.Text, codeTextBox.Text);
				var license = client.GetLicense();
				// A write that succeeds can still leave an invalid or evaluation license, so the
				// window stays open with an error and Result stays false.
				if (license.IsLicenseOk && !license.IsEval)
				{
					Result = true;
                    MessageBox.Show(this, LicenseStrings.SuccessRegistring, LicenseStrings.OrderTitle, MessageBoxButton.OK, MessageBoxImage.Information);
					Close();
				}
				else
					MessageBox.Show(LicenseStrings.ErrorText, LicenseStrings.OrderTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
			catch(Exception ex)
			{
				// Any failure to enter or read the license is logged and shown to the user instead
				// of escaping the click handler.
				Trace.TraceWarning(ex.ToString());
				MessageBox.Show(this, LicenseStrings.WriteError, LicenseStrings.WriteErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
	}
}
