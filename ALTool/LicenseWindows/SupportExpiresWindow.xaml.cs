using System;
using System.Diagnostics;
using System.Windows;
using ResStrings;

namespace ALTool.LicenseWindows
{
	/// <summary>
	/// Tells that the support period of the license has expired and offers to renew it.
	/// </summary>
	public partial class SupportExpiresWindow
	{
		public SupportExpiresWindow()
		{
			InitializeComponent();
			Title = LicenseStrings.SupportExpiredTitle;
			textBlock1.Text = LicenseStrings.SupportExpiredText;
			renewButton.Content = LicenseStrings.SupportExpiredRenewButton;
			closeButton.Content = LicenseStrings.SupportExpiredCloseButton;
		}

		private void RenewButtonClick(object sender, RoutedEventArgs e)
		{
			Process.Start(new ProcessStartInfo(new Uri(LicenseStrings.SupportExpiredRenewLink).AbsoluteUri));
			Close();
		}
	}
}
