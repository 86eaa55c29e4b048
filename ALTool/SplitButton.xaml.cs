/*
 * A drop-down menu whose entries are ComboBoxItems, addressed by their exact header text. Entries
 * are added with AddMenuItem and enabled or disabled with TurnOnOff, and handlers attach to an
 * entry's Selected event. Opening the drop-down clears the selection, so picking the same entry
 * twice raises Selected both times.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.CodeDom.Compiler;

namespace ALTool {
    public partial class SplitButton : UserControl {
        public SplitButton() {
            InitializeComponent();
        }

        public void AddMenuItem(string header, bool isEnabled) {
            ComboBoxItem item = new ComboBoxItem {
                Content = header,
                IsEnabled = isEnabled
            };            
            ComboBox.Items.Add(item);
            // The handler is attached once per added item; each run only resets the selection.
            ComboBox.DropDownOpened += ComboBox_DropDownOpened;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e) {
            ComboBox.SelectedIndex = -1;
        }
        
        /// <summary>
        /// Applies to every entry whose header matches exactly, case-sensitively.
        /// </summary>
        public void TurnOnOff(string item, bool isEnabled) {
            (from ComboBoxItem x
             in ComboBox.Items
             where (string)(x.Content) == item
             select x).ToList().ForEach(x => (x).IsEnabled = isEnabled);
        }
        
        /// <summary>
        /// Returns the first entry with this exact header, or null.
        /// </summary>
        public ComboBoxItem GetItem(string item) {
            return (from ComboBoxItem x
             in ComboBox.Items
             where (string)(x.Content) == item
                    select x).FirstOrDefault();
        }

        public void AddMenuEventHandler(string item, RoutedEventHandler handler) {
            ComboBoxItem comboItem = GetItem(item);
            // An unknown header is ignored without error.
            if (comboItem == null)
                return;
            comboItem.Selected += handler;
        }
        
    }
}
