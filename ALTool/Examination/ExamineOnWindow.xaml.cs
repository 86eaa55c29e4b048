/*
 * Dialog that asks which computer to examine the given account on. The name can be typed or picked
 * from the joined domain, and a non-empty name is returned through Result with DialogResult true.
 */
using System.Windows;

namespace ALTool.Examination
{
    /// <summary>
    /// Interaction logic for ExamineOnWindow.xaml
    /// </summary>
    public partial class ExamineOnWindow : Window
    {
        /// <summary>
        /// accName is only shown in the prompt text. Focus starts in the computer box so the name
        /// can be typed right away.
        /// </summary>
        public ExamineOnWindow( string accName )
        {
            InitializeComponent();
            Title = ResStrings.MainWindow.ExamineOn;
            promptTextBlock.Text = string.Format( ResStrings.ExaminationStrings.ExamineOnAccountText, accName );
            computerTextBox.Focus();
        }

        /// <summary>
        /// Stays null unless OK was pressed with a non-empty name.
        /// </summary>
        public string Result { get; private set; }

        private void browseButton_Click( object sender, RoutedEventArgs e )
        {
            // The picker is restricted to computer objects in the joined domain, and MultiSelect
            // is off so that SelectedObject holds the single choice.
            EllaVanLib.DirectoryObjectPicker.DirectoryObjectPickerDialog dlg = new EllaVanLib.DirectoryObjectPicker.DirectoryObjectPickerDialog()
            {
                AllowedObjectTypes = EllaVanLib.DirectoryObjectPicker.ObjectTypes.Computers,
                DefaultLocations = EllaVanLib.DirectoryObjectPicker.Locations.JoinedDomain,
                MultiSelect = false,
            };
            // Any result other than Cancel copies the selection. A missing selection clears the
            // box to an empty string instead of leaving the old text.
            if ( dlg.ShowDialog() != System.Windows.Forms.DialogResult.Cancel )
            {
                computerTextBox.Text = dlg.SelectedObject == null ? "" : dlg.SelectedObject.Name;
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a null or empty string is rejected, so a name made only of spaces is accepted
            // as it is.
            if(string.IsNullOrEmpty(computerTextBox.Text))
            {
                MessageBox.Show(ResStrings.ExaminationStrings.ErrorText, ResStrings.ExaminationStrings.ErrorTitle);
                return;
            }
            Result = computerTextBox.Text;
            this.DialogResult = true;
            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
    }
}
