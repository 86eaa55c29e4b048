/*
 * Dialog for editing the members of one RoleCollection, which the list box shows through its
 * DataContext. Add opens a directory object picker, turns each chosen object into a
 * SecurityIdentifier and adds it as a SecurityEntity tagged with the collection's role. Remove
 * deletes the selected entries. OK closes with DialogResult true, while Cancel or Escape calls
 * Rollback on the collection before closing with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using ALTool.ALService;
using ALTool.Clients;
using EllaVanLib.DirectoryObjectPicker;
using DirectoryObject = EllaVanLib.DirectoryObjectPicker.DirectoryObject;

namespace ALTool
{
    /// <summary>
    /// Interaction logic for WindowModifyRole.xaml
    /// </summary>
    public partial class WindowModifyRole : Window
    {
        #region Private fields

        private readonly RoleCollection collection;

        #endregion

        #region Public constructors

        public WindowModifyRole(string title, RoleCollection collection)
        {
            InitializeComponent();

            Title = title;
            listBox.DataContext = collection;
            this.collection = collection;

            KeyDown += WindowModifyRole_KeyDown;
        }

        #endregion

        #region Service methods

        private void WindowModifyRole_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Marking the key handled stops it routing further; the cancel path then rolls
                // back and closes the dialog.
                e.Handled = true;
                CancelButtonClick(sender, new RoutedEventArgs());
            }
        }

       
        #endregion

        #region Private methods

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            (listBox.DataContext as RoleCollection).Rollback();
            DialogResult = false;
            Close();
        }

        private void listBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The button is enabled only when the change added at least one item to the selection.
            RemoveButton.IsEnabled = e.AddedItems.Count != 0;
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Objects with no directory path are translated by account name, and the rest are read
        /// from their path. Any failure is logged and yields null, so the caller can skip that
        /// object.
        /// </summary>
        private SecurityIdentifier DirectoryObjectToSid(DirectoryObject obj)
        {
            try
            {
                return string.IsNullOrEmpty(obj.Path) ? 
                    new NTAccount(obj.Name).Translate(typeof(SecurityIdentifier)) as SecurityIdentifier :
                    GetSidFromPath(obj.Path);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Reads the binary objectsid attribute at the path into a SID. If that throws, the path is
        /// sent to the security service, which returns the SID as a string; exceptions from that
        /// fallback propagate to DirectoryObjectToSid.
        /// </summary>
        private SecurityIdentifier GetSidFromPath(string path)
        {
            try
            {
                var entry = new DirectoryEntry(path);
                return new SecurityIdentifier((byte[])entry.Properties["objectsid"][0], 0);
            }
            catch (Exception e)
            {
                Trace.TraceWarning(e.ToString());
                using (var client = new SecurityClient())
                {
                    return new SecurityIdentifier(client.GetSidByLdapPath(path));
                }
            }
        }

        #endregion

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                var picker = new DirectoryObjectPickerDialog
                {
                    AllowedObjectTypes =
                        ObjectTypes.Users | ObjectTypes.Groups | ObjectTypes.BuiltInGroups | ObjectTypes.WellKnownPrincipals,
                    DefaultLocations = Locations.JoinedDomain,
                    MultiSelect = true,
                };
               
                // Cancel returns without touching the collection; any other result goes on to read
                // the selection.
                var result = picker.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.Cancel) return;
                // Objects whose SID cannot be resolved drop out here: picking three objects where
                // one fails adds two entities, each carrying the collection's current Role.
                var entities =
                    picker.SelectedObjects.Select(DirectoryObjectToSid)
                        .Where(x => x != null)
                        .Select(x => new SecurityEntity
                                         {
                                             Role = collection.Role, 
                                             Sid = x.Value
                                         })
                        .ToList();
                entities.ForEach(x => collection.Add(x));
            }
            catch (Exception er)
            {
                Trace.TraceError("{0}\n{1}", er.Message, er.StackTrace);
            }
        }

        private void RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The selection is copied first because removing items from the bound collection
                // changes SelectedItems, which would otherwise be enumerated during the removal.
                var selected = listBox.SelectedItems.Cast<SecurityEntity>().ToList();
                selected.ForEach(x => collection.Remove(x));
            }
            catch (Exception er)
            {
                Trace.TraceError("{0}\n{1}", er.Message, er.StackTrace);
            }
        }
    }
}
