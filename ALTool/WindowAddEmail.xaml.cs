/*
 * Dialog that adds one email address to the notification list of the owning WindowSettings. The
 * address must be non-empty and match the configured mail pattern, and it is added only if it is
 * not already listed.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace ALTool
{
    /// <summary>
    /// Interaction logic for WindowAddEmail.xaml
    /// </summary>
    public partial class WindowAddEmail : Window
    {
        public WindowAddEmail()
        {
            InitializeComponent();
            Title = ResStrings.Titles.AddEmail;
            textBox.Focus();
        }

        /// <summary>
        /// The checks run in order: empty text, then the case-insensitive pattern match. Either
        /// failure shows a message and keeps the dialog open.
        /// </summary>
        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            string newAddress = textBox.Text;
            if (String.IsNullOrEmpty(newAddress))
            {
                MessageBox.Show(ResStrings.NotificationsStrings.AddMailErrorEmtyAddress, ResStrings.NotificationsStrings.ErrorTitle);
                return;
            }
            if (!Regex.IsMatch(newAddress, Properties.Resources.MailPattern, RegexOptions.IgnoreCase))
            {
                MessageBox.Show(ResStrings.NotificationsStrings.AddMailErrorInvalid, ResStrings.NotificationsStrings.ErrorTitle);
                return;
            }
            // The owner must be a WindowSettings whose list view is bound to an
            // ObservableCollection of strings. Adding to that collection updates the list view
            // directly.
            var recipients = (Owner as WindowSettings).listViewNotificationList.ItemsSource as System.Collections.ObjectModel.ObservableCollection<string>; 
            if (!recipients.Contains(textBox.Text, StringComparer.InvariantCultureIgnoreCase))
            {
                recipients.Add(textBox.Text);
            }
            Close();
        }
    }
}
