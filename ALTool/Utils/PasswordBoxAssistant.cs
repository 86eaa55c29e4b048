/*
 * Attached properties that let a PasswordBox's password take part in data binding through
 * BoundPassword. Setting BindPassword to true subscribes HandlePasswordChanged, which copies typed
 * text into BoundPassword. A change to BoundPassword that comes from a binding is written into the
 * box by OnBoundPasswordChanged. The private UpdatingPassword flag, kept per box, stops a value
 * from being written back into the box that produced it.
 */
using System.Windows;
using System.Windows.Controls;

namespace ALTool.Utils
{
    public static class PasswordBoxAssistant
    {
        /// <summary>
        /// Defaults to the empty string; the callback runs only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof (string), typeof (PasswordBoxAssistant),
                                                new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached("BindPassword",
                                                                                                     typeof (bool),
                                                                                                     typeof (
                                                                                                         PasswordBoxAssistant
                                                                                                         ),
                                                                                                     new PropertyMetadata
                                                                                                         (false,
                                                                                                          OnBindPasswordChanged));

        /// <summary>
        /// Private per-box flag, true only while HandlePasswordChanged is pushing the box's text
        /// into BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool),
                                                typeof (PasswordBoxAssistant), new PropertyMetadata(false));

        /// <summary>
        /// Does nothing until BindPassword is true, so a BoundPassword value set before
        /// BindPassword is not copied into the box.
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string) e.NewValue;

            // When the change came from HandlePasswordChanged the box already holds this text, so
            // the write is skipped; the handler stays detached during any write so the
            // PasswordChanged it raises does not push the value back.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // update the handler to handle future changes to the password
            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            var box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            // Unsubscribing on an old value of true and subscribing on a new value of true keeps
            // at most one handler per box when BindPassword is toggled.
            var wasBound = (bool) (e.OldValue);
            var needToBind = (bool) (e.NewValue);

            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            // Clearing the flag afterwards lets later changes from the binding reach the box
            // again.
            SetUpdatingPassword(box, false);
        }

        /// <summary>
        /// These accessors follow the Get/Set naming that WPF uses to expose attached properties to
        /// XAML.
        /// </summary>
        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string) dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
