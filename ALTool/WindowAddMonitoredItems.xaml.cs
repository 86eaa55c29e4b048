/*
 * Edits a caller's ManagedObject as either a single domain controller, named in textBoxDC, or a
 * domain, named in textBoxDomain, covering all its controllers or only the PDC. The constructor
 * fills the controls from the object and the radio handlers enable the matching box. ButtonOkClick
 * writes Kind and Name back, checks them, and sets DialogResult to true only when they pass.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ALTool.ALService;

namespace ALTool
{
	/// <summary>
	/// Interaction logic for WindowAddMonitoredItems.xaml
	/// </summary>
	public partial class WindowAddMonitoredItems : Window
	{
		readonly ManagedObject mo;

		private readonly ManagedObject[] existingObjects;


		public WindowAddMonitoredItems(ManagedObject mo, ManagedObject[] existingObjects)
		{
			this.existingObjects = existingObjects;
			InitializeComponent();
			textBoxDomain.Focus();
			textBoxDomain.SelectAll();
			this.mo = mo;
			radioButtonDC.IsChecked = mo.Kind == ManagedObjectTypes.DC;
			if (radioButtonDC.IsChecked != null && radioButtonDC.IsChecked.Value)
			{
				textBoxDC.Text = this.mo.Name;
				textBoxDC.SelectAll();
			}
			else
			{
				textBoxDomain.Text = this.mo.Name;
				textBoxDomain.SelectAll();
				radioButtonAllDC.IsChecked = (this.mo.Kind == ManagedObjectTypes.AllDomainControllers);
				// PDC-only is set to the opposite of all-DCs, so one of the pair is checked; an
				// unset state stays unset.
				radioButtonPDConly.IsChecked = (radioButtonAllDC.IsChecked == null ? (bool?)null : !radioButtonAllDC.IsChecked.GetValueOrDefault());
			}
		}

		void SetChildControlsCorrectEnabledStatus(bool domainChecked)
		{
			// The controls can still be null when a Checked handler fires while
			// InitializeComponent is loading the XAML.
			if (radioButtonAllDC != null && radioButtonPDConly != null)
			{
				textBoxDomain.IsEnabled = radioButtonAllDC.IsEnabled = radioButtonPDConly.IsEnabled = domainChecked;
				textBoxDC.IsEnabled = !domainChecked;
			}
		}

		private void RadioButtonDcChecked(object sender, RoutedEventArgs e)
		{
			SetChildControlsCorrectEnabledStatus(false);
			if (textBoxDC != null)
			{
				textBoxDC.Focus();
				textBoxDC.SelectAll();
			}
		}

		private void RadioButtonDomainChecked(object sender, RoutedEventArgs e)
		{
			SetChildControlsCorrectEnabledStatus(true);
			if (textBoxDomain != null)
			{
				textBoxDomain.Focus();
				textBoxDomain.SelectAll();
			}
		}

		private void ButtonOkClick(object sender, RoutedEventArgs e)
		{
			// ?? binds tighter than ?:, so this reads (IsChecked ?? false) ? DC : .... With the DC
			// button off, a checked PDC-only button gives PDCOnly and anything else gives
			// AllDomainControllers.
			mo.Kind = radioButtonDC.IsChecked ?? false
				? ManagedObjectTypes.DC
				: ((radioButtonPDConly.IsChecked ?? false) ? ManagedObjectTypes.PDCOnly : ManagedObjectTypes.AllDomainControllers);
			// Kind and Name change on mo before the checks below, so a rejected entry still leaves
			// them changed while the dialog stays open.
			if ((radioButtonDC.IsChecked ?? false))
				mo.Name = textBoxDC.Text;
			else
				mo.Name = textBoxDomain.Text;
			if (mo.Kind == ManagedObjectTypes.DC && String.IsNullOrEmpty(mo.Name))
			{
				MessageBox.Show(ResStrings.MonitoredItemsStrings.ErrorDCEmpty, ResStrings.NotificationsStrings.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			if (String.IsNullOrEmpty(mo.Name))
			{
				MessageBox.Show(ResStrings.MonitoredItemsStrings.ErrorDomainEmpty, ResStrings.NotificationsStrings.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			// A duplicate is an existing object of the same kind whose name matches ignoring case.
			if (existingObjects.Any(x=>x.Kind == mo.Kind && String.Compare(x.Name, mo.Name, true) == 0))
			{
				MessageBox.Show(ResStrings.MonitoredItemsStrings.AlreadyExistsText, ResStrings.NotificationsStrings.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			DialogResult = true;
			Close();
		}
	}
}
