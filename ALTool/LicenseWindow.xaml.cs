/*
 * Trial prompt that shows the remaining evaluation days as text and as a progress bar, and tells
 * the caller through Result whether it may continue. Result becomes true when the user chooses to
 * evaluate, or when the license-entry dialog reports success. Otherwise it stays false.
 */
using ALTool.Clients;
using ALTool.Properties;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ALTool.LicenseWindows;

namespace ALTool {
    public partial class LicenseWindow : Window {

        LicenseClient client;
        ALTool.ALService.LicenseInfo info;
        
        public bool Result { get; set; }

        internal LicenseWindow(LicenseClient client,
            ALTool.ALService.LicenseInfo info, bool canEval) {
            this.InitializeComponent();
            Title = ResStrings.LicenseStrings.EvaluationTitle;
            textBlock1.Text = ResStrings.LicenseStrings.EvWelcomeText;
            textBlock2.Text = ResStrings.LicenseStrings.EvaluationDesc;
            textBlock4.Text = ResStrings.LicenseStrings.LoginMessage;
            aleIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                Properties.Resources.ale.Handle,
                System.Windows.Int32Rect.Empty, 
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            aleIcon.Width = 40;
            aleIcon.Height = 40;
            this.client = client;
            this.info = info;

            // Without evaluation rights the display shows zero days left and a full bar.
            if (!canEval)
                info.DaysLeft = 0;
            evalTextBlock.Text = string.Format(ResStrings.LicenseStrings.DaysLeft, info.DaysLeft);
            progressBar1.Minimum = 0;
            progressBar1.Maximum = info.TotalTrialDays;
            // The bar shows days used: with 30 total days and 12 left, the value is 18.
            progressBar1.Value = info.TotalTrialDays - info.DaysLeft;
            EvaluateButton.IsEnabled = canEval;
            Result = false;
        }

        private void EvaluateButtonClick(object sender, RoutedEventArgs e) {
            Result = true;
            this.Close();
        }

        private void OrderButton_Click(object sender, RoutedEventArgs e) {
            
            // Opens the order link with the shell's default handler.
            Process.Start(new ProcessStartInfo(new Uri(ResStrings.LicenseStrings.OrderLink).AbsoluteUri));
        }

        /// <summary>
        /// Result is copied from the license-entry dialog, and this window closes only on success,
        /// so the user can still evaluate or order after a failed entry.
        /// </summary>
        private void CodeButton_Click(object sender, RoutedEventArgs e) {
            EnterLicenseWindow licenseWindow = new EnterLicenseWindow(client);
            licenseWindow.Owner = this;
            licenseWindow.ShowDialog();
            Result = licenseWindow.Result;
            if (licenseWindow.Result)
                this.Close();
        }
    }
}
