/*
 * Settings dialog for the monitored domains and domain controllers, email notification options,
 * remote control settings and membership of two security roles. The constructor loads each part
 * from its service client (SettingsClient, RemoteControlClient, SecurityClient) and fills the
 * controls. The button handlers change only local copies: the list view rows, the bound models and
 * the two role collections. Nothing is written back until OK passes the remote control check and
 * then the notification check. It then saves the monitored list, remote settings, roles and
 * notification settings in that order. MonitoredObjects gives the accepted list to the caller, and
 * closing the window closes all three clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Mail;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using ALObjFilter;
using ALTool.ALService;
using ALTool.Clients;

namespace ALTool
{
    public partial class WindowSettings : Window
    {
        /// <summary>
        /// Loads and later saves both the monitored object list and the notification settings.
        /// </summary>
        private SettingsClient clSettingsManager;
        private readonly SecurityClient clSecurityManager;
        private readonly RemoteControlClient clRemoteControl;
        
        /// <summary>
        /// Role memberships for the Administrators and HelpDeskOperators groups; edits stay in
        /// these objects until Commit runs in ButtonOkClick.
        /// </summary>
        private RoleCollection adminCollection;
        private RoleCollection operatorCollection;

        /// <summary>
        /// The constructor replaces this with the server copy, which also becomes the remote
        /// control tab's data context, so the bindings and the save in ButtonOkClick share one
        /// instance.
        /// </summary>
        private RemoteControlSettings remoteSettings = new RemoteControlSettings();
        
        private delegate Window GetOwnerDelegate();
        
        internal WindowSettings()
        {
            InitializeComponent();

            // Each tab icon is built from an icon resource handle; the empty Int32Rect takes the
            // whole icon.
            notificationsIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                Properties.Resources.notifications.Handle,
                new Int32Rect(),
                BitmapSizeOptions.FromEmptyOptions()
                );

            remoteControlIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                Properties.Resources.remote_control.Handle,
                new Int32Rect(),
                BitmapSizeOptions.FromEmptyOptions()
                );

            securityIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                Properties.Resources.security.Handle,
                new Int32Rect(),
                BitmapSizeOptions.FromEmptyOptions()
                );

            noteIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                Properties.Resources.note_icon.Handle,
                new Int32Rect(),
                BitmapSizeOptions.FromEmptyOptions()
                );

            clSettingsManager = new SettingsClient();
            clSecurityManager = new SecurityClient();
            clRemoteControl = new RemoteControlClient();

            remoteSettings = clRemoteControl.GetRemoteControlSettings();
            RemoteControlTab.DataContext = remoteSettings;
            remoteSettings.Update();

            // Each server object becomes a row wrapper; the handlers below treat every row of
            // listViewMonitoredItems as a ListViewMonitoredItem.
            List<ManagedObject> mos = clSettingsManager.GetManagedObjects().ToList();
            mos.ForEach(mo => listViewMonitoredItems.Items.Add(new ListViewMonitoredItem(mo)));

            NotificationsSettings ns = clSettingsManager.GetNotificationsSettings();

            // The web console link options go to the model on notificationTabs. The SMTP and
            // recipient fields are set directly on the controls, with recipients copied into an
            // ObservableCollection so that removals show in the list.
            NotificationSettingsModel.ApplyServerNotificationSettings(ns);
            
            checkBoxNotifications.IsChecked = ns.IsEnabled;
            listViewNotificationList.ItemsSource = new ObservableCollection<String>(ns.Emails);
            textBoxSMTPServer.Text = ns.SMTPServer;
            textBoxSMTPPort.Text = ns.SMTPPort.ToString();
            textBoxFromAddress.Text = ns.FromAddress;
            
            // Both roles share the security client and get the window's Dispatcher; the
            // AsyncToString callbacks show the member text and enable the modify buttons.
            operatorCollection = new RoleCollection("HelpDeskOperators", Dispatcher, clSecurityManager);
            adminCollection = new RoleCollection("Administrators", Dispatcher, clSecurityManager);

            operatorCollection.Update();
            adminCollection.Update();

            operatorCollection.AsyncToString(ChangeOperatorsRoleString);
            adminCollection.AsyncToString(ChangeAdministratorRoleString);

            // Runs the checkbox handler once so the notification controls start enabled or
            // disabled to match the loaded IsEnabled value.
            CheckBoxClick(checkBoxNotifications, null);
        }
        
        private void ListViewMonitoredItemsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Edit and Remove are enabled only when the change added at least one selected item;
            // deselecting the only item leaves AddedItems empty and disables them.
            buttonRemove.IsEnabled = buttonEdit.IsEnabled = e.AddedItems.Count != 0;
        }

        private void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            // Default values for a new entry; after a true dialog result the row is built from
            // this same instance.
            ManagedObject mo = new ManagedObject() { Kind = ManagedObjectTypes.PDCOnly, Name = "example.com" };

            if (new WindowAddMonitoredItems(mo, GetManagedObjects() ) { Owner = this }.ShowDialog() != true)
                return;
            // A second row with the same Name is not added; the test is an exact, case-sensitive
            // match that ignores Kind, so an existing "example.com" blocks adding "example.com" of
            // another kind.
            if (listViewMonitoredItems.Items.Cast<object>().Any(lvi => lvi is ListViewMonitoredItem && (lvi as ListViewMonitoredItem).Name == mo.Name))
                return;

            listViewMonitoredItems.Items.Add(new ListViewMonitoredItem(mo));
        }

        /// <summary>
        /// Snapshot of the rows as server objects; the Cast throws if any row is not a
        /// ListViewMonitoredItem.
        /// </summary>
        private ManagedObject[] GetManagedObjects()
        {
            return listViewMonitoredItems.Items.Cast<ListViewMonitoredItem>().Select(x => x.ToManagedObject()).ToArray();
        }

        private void ButtonEditClick(object sender, RoutedEventArgs e)
        {
            if (!(listViewMonitoredItems.SelectedItem is ListViewMonitoredItem))
                return;
            ManagedObject mo = (listViewMonitoredItems.SelectedItem as ListViewMonitoredItem).ToManagedObject();
            // The list given to the dialog leaves out entries of the same Kind whose Name matches
            // ignoring case. For example, editing DC "dc1.corp" omits a DC "DC1.CORP" but keeps a
            // domain "dc1.corp". On acceptance the selected row is replaced by a wrapper of mo.
            if (new WindowAddMonitoredItems(mo, GetManagedObjects().Where(x => x.Kind != mo.Kind || string.Compare(x.Name, mo.Name, true) != 0).ToArray()) { Owner = this }.ShowDialog() == true)
                listViewMonitoredItems.Items[listViewMonitoredItems.SelectedIndex] = new ListViewMonitoredItem(mo);

            // Selection is cleared whether or not the dialog was accepted, which also disables
            // Edit and Remove through the selection handler.
            listViewMonitoredItems.UnselectAll();
        }

        private void ButtonRemoveClick(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing items while enumerating
            // SelectedItems would change that collection mid-loop.
            listViewMonitoredItems.SelectedItems.OfType<ListViewMonitoredItem>().ToList().ForEach(x => listViewMonitoredItems.Items.Remove(x));
        }

        private Window GetOwner()
        {
            return this.Owner;
        }
        
        /// <summary>
        /// Display row for a monitored object: Type and Comment encode the Kind.
        /// </summary>
        private class ListViewMonitoredItem
        {
            public string Name { get; set; }
            public string Type { get; set; }
            public string Comment { get; set; }
            
            public ListViewMonitoredItem(ManagedObject mo)
            {
                Name = mo.Name;
                // AllDomainControllers gives Domain and "All DCs", PDCOnly gives Domain and "PDC
                // Only", and any other kind gives DC with an empty comment.
                Type = mo.Kind == ManagedObjectTypes.AllDomainControllers || mo.Kind == ManagedObjectTypes.PDCOnly ? "Domain" : "DC";
                Comment = mo.Kind == ManagedObjectTypes.AllDomainControllers ? "All DCs" : mo.Kind == ManagedObjectTypes.PDCOnly ? "PDC Only" : "";
            }
            
            public ManagedObject ToManagedObject()
            {
                Trace.TraceInformation("name = {0}", Name);
                // Reverses the constructor: "DC" gives DC, "PDC Only" gives PDCOnly, and anything
                // else gives AllDomainControllers.
                return new ManagedObject() { Name = Name, Kind = Type == "DC" ? ManagedObjectTypes.DC : Comment == "PDC Only" ? ManagedObjectTypes.PDCOnly : ManagedObjectTypes.AllDomainControllers };
            }
        }

        /// <summary>
        /// Casts the DataContext of the notification tabs, so it is null when that context is null
        /// and throws if it holds another type.
        /// </summary>
        private NotificationSettingsModel NotificationSettingsModel
        {
            get
            {
                return (NotificationSettingsModel)notificationTabs.DataContext;
            }
        }

        /// <summary>
        /// Returns true with a message for the first failing check in this order: server, port,
        /// sender presence, sender format, web console link. With notifications off it returns
        /// false with a null message.
        /// </summary>
        private bool IsWrongNotificationSettings(out string errorMessage)
        {
            errorMessage = null;
            if (checkBoxNotifications.IsChecked != true)
                return false;
			
            string server = textBoxSMTPServer.Text;
            string port = textBoxSMTPPort.Text;
            string from = textBoxFromAddress.Text;
            // When another tab is selected, this extra resource text is added to every message.
            string tabAddition = tabControlSettings.SelectedItem==notificationTabs ? "" :  ResStrings.NotificationsStrings.ErrorTabAddition;

            if (string.IsNullOrEmpty(server))
            {
                errorMessage = ResStrings.NotificationsStrings.ErrorEmptyServer + tabAddition;
                return true;
            }
            int portNum;
            // The port must parse as an int from 0 to 65535: "70000" or "25a" gives the port
            // error, while "0" passes.
            if (string.IsNullOrEmpty(port) || !int.TryParse(port, out portNum) || portNum < 0 || portNum > 65535)
            {
                errorMessage = ResStrings.NotificationsStrings.ErrorPort + tabAddition;
                return true;
            }
            if (string.IsNullOrEmpty(from))
            {
                errorMessage = ResStrings.NotificationsStrings.ErrorFromAddress + tabAddition;
                return true;
            }
            // The sender address is matched against the MailPattern resource.
            if (!Regex.IsMatch(from, Properties.Resources.MailPattern))
            {
                errorMessage = ResStrings.NotificationsStrings.ErrorEmail + tabAddition;
                return true;
            }
            // A link is required only when the model is set to include it.
            if (NotificationSettingsModel.IncludeWebConsoleLink && string.IsNullOrEmpty(NotificationSettingsModel.CurrentString))
            {
                errorMessage = ResStrings.NotificationsStrings.WebConsoleEmptyLinkError + tabAddition;
                return true;
            }
            return false;
        }


        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // Remote control settings are checked first, so with both tabs invalid only the remote
            // message appears; the flag tells it whether its own tab is the selected one.
            if (!remoteSettings.IsModelCorrect())
            {
                MessageBox.Show(remoteSettings.GetErrorMessage(tabControlSettings.SelectedItem==RemoteControlTab), ResStrings.RemoteControlStrings.WrongSettingsCaption, MessageBoxButton.OK);
                return;
            }
            string errorMessage;
            if (IsWrongNotificationSettings(out errorMessage))
            {
                MessageBox.Show(errorMessage, ResStrings.NotificationsStrings.ErrorTitle);
                return;
            }
            try
            {
                // Monitored objects are saved first; a false result stops here, before remote
                // settings, roles or notifications are sent.
                bool result = clSettingsManager.ResetSettings(this.listViewMonitoredItems.Items.OfType<ListViewMonitoredItem>().Select((item) => item.ToManagedObject()).ToList());

                if (!result)
                {
                    MessageBox.Show(ResStrings.SettingsStrings.CantSaveSettings, ResStrings.NotificationsStrings.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                clRemoteControl.SetRemoteControlSettings(remoteSettings);
                operatorCollection.Commit();
                adminCollection.Commit();

                // The query is deferred, so it reads the rows whenever the caller enumerates it;
                // rows whose conversion returned null and rows of kind DC are dropped.
                MonitoredObjects = (from x in listViewMonitoredItems.Items.OfType<ListViewMonitoredItem>() select GetMonitoredServer(x)).Where(x=>x!=null && !(x.Type == ManagedObjectTypes.DC));

                int port;

                NotificationSettingsModel notificationSettingsModel = NotificationSettingsModel;
                // The port falls back to 25 only when the text does not parse, which validation
                // allows only while notifications are off.
                clSettingsManager.SetNotificationsSettings(new NotificationsSettings
                {
                    Emails = listViewNotificationList.Items.Cast<string>().ToList(),
                    FromAddress = textBoxFromAddress.Text,
                    IsEnabled = checkBoxNotifications.IsChecked == true,
                    SMTPPort = int.TryParse(textBoxSMTPPort.Text, out port) ? port : 25,
                    SMTPServer = textBoxSMTPServer.Text,
                    IncludeWebAddress = notificationSettingsModel.IncludeWebConsoleLink,
                    WebAddress = notificationSettingsModel.CurrentString,
                    WebAddressesHistory = notificationSettingsModel.UsedLinks.ToList()
                });

                // Setting DialogResult closes the dialog and reports the save to the owner.
                DialogResult = true;
            }
            catch(Exception exception)
            {
                // Any failure while saving, even after some parts were already sent, goes to
                // MainWindow.Crash, and DialogResult is not set.
                MainWindow.Crash(exception);
            }
        }

        private MonitoredServerState GetMonitoredServer(ListViewMonitoredItem item)
        {
            try
            {
                ManagedObject mo = item.ToManagedObject();
                // Domain kinds use the name as the domain, while a DC name drops its first label.
                // For example, "dc1.corp.example.com" gives domain "corp.example.com" and name
                // "dc1"; a name with no dot gives an empty domain.
                string domain = mo.Kind == ManagedObjectTypes.AllDomainControllers || mo.Kind == ManagedObjectTypes.PDCOnly ? mo.Name : new String(mo.Name.SkipWhile(x => x != '.').Skip(1).ToArray());
                string name = mo.Kind == ManagedObjectTypes.DC ? mo.Name.Split('.')[0] : "";
                return new MonitoredServerState { AuditState = AuditStates.Unknown, ConnectionState = ConnectionStates.Connecting, Domain = domain, Name = name, Type = mo.Kind };
            }
            catch (Exception ex)
            {
                // A failure is traced and yields null, which the OK handler filters out.
                Trace.TraceWarning(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Null until OK succeeds.
        /// </summary>
        internal IEnumerable<MonitoredServerState> MonitoredObjects { get; private set; }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Close errors are swallowed so that base.OnClosed still runs, though a failure on
                // an earlier client skips closing the later ones.
                clSettingsManager.Close();
                clSecurityManager.Close();
                clRemoteControl.Close();
            }
            catch
            {
            }
            base.OnClosed(e);
        }

        private void CheckBoxClick(object sender, RoutedEventArgs e)
        {
            // Every other child of canvasNotifications follows the checkbox state; sender must be
            // a CheckBox.
            foreach(UIElement element in canvasNotifications.Children.Cast<UIElement>().Where(x => x != sender as UIElement))
            {
                element.IsEnabled = (sender as CheckBox).IsChecked==true;
            }

        }

        private void ButtonAddEmailClick(object sender, RoutedEventArgs e)
        {
            new WindowAddEmail() { Owner = this }.ShowDialog();
        }

        /// <summary>
        /// Removes the selected address from the collection set in the constructor; with no
        /// selection nothing is removed.
        /// </summary>
        private void ButtonRemoveEmailClick(object sender, RoutedEventArgs e)
        {
            (listViewNotificationList.ItemsSource as ObservableCollection<string>).Remove(listViewNotificationList.SelectedItem as string);
        }

        private void ModifyAdministratorsButtonClick(object sender, RoutedEventArgs e)
        {
            // The dialog receives the collection itself; the display text is refreshed only on
            // acceptance, and the change is saved later by Commit on OK.
            if (new WindowModifyRole(ResStrings.SecurityStrings.ModifyAdministratorsTitle, adminCollection) { Owner = this }.ShowDialog() != true)
                return;

            adminCollection.AsyncToString(ChangeAdministratorRoleString);
        }

        private void ModifyOperatorsButtonClick(object sender, RoutedEventArgs e)
        {
            if (new WindowModifyRole(ResStrings.SecurityStrings.ModifyOperatorsTitle, operatorCollection) { Owner = this }.ShowDialog() != true)
                return;

            operatorCollection.AsyncToString(ChangeOperatorsRoleString);
        }

        /// <summary>
        /// AsyncToString callback: enables the modify button and shows the member text.
        /// </summary>
        private void ChangeAdministratorRoleString(string result)
        {
            modifyAdministratorsButton.IsEnabled = true;
            adminTextBox.Text = result;
        }

        private void ChangeOperatorsRoleString(string result)
        {
            ModifyOperatorsButton.IsEnabled = true;
            operatorsTextBox.Text = result;
        }

        private void onlyDigitsTextPreviewInput(object sender, TextCompositionEventArgs e)
        {
            int parsed;

            // Input whose text does not parse as an int is dropped, for example "a" or a lone "-".
            if (!int.TryParse(e.Text, out parsed))
                e.Handled = true;
        }

        private void ButtonHelpClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowHelp();
        }
    }
}
