/*
 * Dialog that collects a new password and the related options for resetting an account. The caller
 * gets the parameter object through the constructor's out argument, and it is filled only when OK
 * succeeds.
 */
using System.Windows;
using System;
using System.Windows.Controls;

namespace ALTool
{
    /// <summary>
    /// Interaction logic for WindowResetPassword.xaml
    /// </summary>
    public partial class WindowResetPassword : Window
    {
        /// <summary>
        /// The constructor hands this same object to the caller. The caller reads it after the
        /// dialog closes, and if Cancel was pressed it still holds its initial values.
        /// </summary>
        ClassRPParams rpParams = new ClassRPParams();

        internal WindowResetPassword(out ClassRPParams rpParams, string username, bool isLockedOut)
        {
            InitializeComponent();
            Title = ResStrings.ResetPasswordStrings.ResetPwd;
            textBlockNewPwd.Text = ResStrings.ResetPasswordStrings.EnterPwd;
            textBlockNewPwdConfirm.Text = ResStrings.ResetPasswordStrings.ConfirmPwd;
            checkBoxUsrMustChngPwd.Content = ResStrings.ResetPasswordStrings.MustChangePwd;
            checkBoxUnlock.Content = ResStrings.ResetPasswordStrings.Unlock;
            textBoxNewPwd.Focus();
            rpParams = this.rpParams;
            TextBlockResetPassword.Text = String.Format("Reset password for {0}:", username);
            // The unlock option can only be chosen when the account is reported as locked out.
            checkBoxUnlock.IsEnabled = isLockedOut;
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonOkClick(object sender, RoutedEventArgs e)
        {
            // The check compares only the two entries with each other. A mismatch shows a message
            // and keeps the dialog open.
            if (textBoxNewPwd.Password != textBoxNewPwdConfirm.Password)
            {
                MessageBox.Show(Properties.Resources.WrongPasswordMessage, ResStrings.ResetPasswordStrings.ErrorTitle);
                return;
            }

            rpParams.Password = textBoxNewPwd.Password;
            // IsChecked is a nullable bool, so comparing it with true turns an unset state into
            // false.
            rpParams.ExpirePassword = checkBoxUsrMustChngPwd.IsChecked == true;
            rpParams.Unlock = checkBoxUnlock.IsChecked == true;
            DialogResult = true;
            Close();
        }
    }
}
