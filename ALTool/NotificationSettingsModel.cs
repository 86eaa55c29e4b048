/*
 * Bindable notification settings: each setter stores its value and raises PropertyChanged for the
 * bound view. Enabling or disabling notifications also sets WebConsoleSettingsEnabled. UsedLinks
 * merges the stored link history with the current link, ignoring case, so setting CurrentString
 * raises UsedLinks too. ApplyServerNotificationSettings fills every property from the server's
 * settings object.
 */
using ALTool.Properties;
using System;
using System.Linq;

namespace ALTool {
    internal class NotificationSettingsModel : System.ComponentModel.INotifyPropertyChanged {
        private bool isEnabled;
        private bool webConsoleSettingsEnabled;
        private bool includeWebConsoleLink;
        private string currentWebConsoleLink;
        private string[] usedLinks;


        public bool IsEnabled {
            get { return this.isEnabled; }
            set {
                this.isEnabled = value;
                this.RaisePropertyChanged("IsEnabled");

                // Keeps the web console options enabled exactly when notifications are; setting
                // WebConsoleSettingsEnabled later can make them differ.
                this.WebConsoleSettingsEnabled = value;
            }
        }

        public bool WebConsoleSettingsEnabled {
            get { return this.webConsoleSettingsEnabled; }
            set {
                this.webConsoleSettingsEnabled = value;
                this.RaisePropertyChanged("WebConsoleSettingsEnabled");
            }
        }

        public bool IncludeWebConsoleLink {
            get { return this.includeWebConsoleLink; }
            set { 
                this.includeWebConsoleLink = value;
                this.RaisePropertyChanged("IncludeWebConsoleLink");
            }
        }

        public string CurrentString {
            get { return this.currentWebConsoleLink; }
            set {
                this.currentWebConsoleLink = value;
                this.RaisePropertyChanged("CurrentString");
                this.RaisePropertyChanged("UsedLinks");
            }
        }

        /// <summary>
        /// Union with a case-insensitive comparer: history {"Alpha"} with current "ALPHA" yields
        /// one entry in the history's spelling. A null or empty current link returns the stored
        /// array itself.
        /// </summary>
        public string[] UsedLinks {
            get {
                if (!string.IsNullOrEmpty(CurrentString)) {
                    return this.usedLinks.Union(new string[] { CurrentString }, StringComparer.InvariantCultureIgnoreCase).ToArray();
                }
                return this.usedLinks;
            }
            set {
                this.usedLinks = value;
                this.RaisePropertyChanged("UsedLinks");
            }
        }

        public NotificationSettingsModel() {
            // Starting with an empty array means UsedLinks never unions with null before server
            // settings arrive.
            this.usedLinks = new string[0];
            this.IsEnabled = false;
        }
        
        public void ApplyServerNotificationSettings(ALTool.ALService.NotificationsSettings serverSettings) {
            this.IsEnabled = serverSettings.IsEnabled;
            this.IncludeWebConsoleLink = serverSettings.IncludeWebAddress;
            // A missing address becomes empty, so UsedLinks skips the union.
            this.CurrentString = serverSettings.WebAddress ?? string.Empty;
            // Removes history entries that differ only in case; UsedLinks is raised again here
            // after CurrentString raised it.
            this.UsedLinks = serverSettings.WebAddressesHistory.Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName) {
            // The local copy means a handler removed between the check and the call cannot cause a
            // null invocation.
            var pc = this.PropertyChanged;
            if (pc != null) {
                pc(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
