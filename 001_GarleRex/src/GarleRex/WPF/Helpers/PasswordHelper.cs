/*
 * Makes a PasswordBox's text bindable by mirroring it into an attached Password property, because
 * PasswordBox.Password is a plain CLR property. Setting Attach to true hooks the box's
 * PasswordChanged event. Typing then copies the text into the attached property, and a change that
 * comes from a binding is pushed back into the box. The private IsUpdating flag marks a copy that
 * started in the box, so the property-changed callback does not write the same text back into it.
 */
using System.Windows;
using System.Windows.Controls;

namespace GarleRex.WPF.Helpers
{
    public static class PasswordHelper
    {

        /// <summary>
        /// Var used internally
        /// </summary>
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordHelper), new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// Var used internally
        /// </summary>
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached("Attach", typeof(bool), typeof(PasswordHelper), new PropertyMetadata(false, Attach));

        /// <summary>
        /// Var used internally
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty = DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordHelper));

        /// <summary>
        /// Get the attached property to set the password
        /// </summary>
        /// <param name="dp">passed object</param>
        /// <param name="value">set true to set the password</param>
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        /// <summary>
        /// Get the value of the attached attachProperty
        /// </summary>
        /// <param name="dp">passed object</param>
        /// <returns>true if the password is set</returns>
        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        /// <summary>
        /// Get the password from the attached property
        /// </summary>
        /// <param name="dp">passed object</param>
        /// <returns>password associated with the property</returns>
        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        /// <summary>
        /// Set the password with the help of the attached property
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="value"></param>
        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        /// <summary>
        /// Get the value of the updating property
        /// </summary>
        /// <param name="dp">passed object</param>
        /// <returns>are we updating?</returns>
        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        /// <summary>
        /// Set IsUpdating property with attached property
        /// </summary>
        /// <param name="dp">passed object</param>
        /// <param name="value">are we updating?</param>
        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// Handles changes to the password property.
        /// </summary>
        /// <param name="sender">passed object</param>
        /// <param name="e">passed event</param>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox pwdBox = sender as PasswordBox;

            if (pwdBox != null)
            {
                // The handler is removed before writing and added again afterwards, so setting
                // Password here does not re-enter PasswordChanged, and the pair leaves exactly one
                // subscription.
                pwdBox.PasswordChanged -= PasswordChanged;

                // When the change started in PasswordChanged, the box already holds this text, so
                // the write is skipped.
                if (!GetIsUpdating(pwdBox))
                    pwdBox.Password = (string)e.NewValue;

                pwdBox.PasswordChanged += PasswordChanged;
            }
        }

        /// <summary>
        /// Handle the changes to the attached property
        /// </summary>
        /// <param name="sender">passed object</param>
        /// <param name="e">passed event</param>
        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;

            if (passwordBox == null)
                return;

            // Subscribing follows the flag's changes: true to false unsubscribes and false to true
            // subscribes, so this callback never hooks the event twice.
            if ((bool)(e.OldValue))
                passwordBox.PasswordChanged -= PasswordChanged;

            if ((bool)(e.NewValue))
                passwordBox.PasswordChanged += PasswordChanged;
        }

        /// <summary>
        /// Handles the password change event
        /// </summary>
        /// <param name="sender">passed object</param>
        /// <param name="e">passed event</param>
        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            // IsUpdating brackets the copy. While it is true, OnPasswordPropertyChanged leaves the
            // box's text alone, and it is cleared once the attached property holds the new text.
            SetIsUpdating(passwordBox, true);

            if (passwordBox == null)
                return;

            // For example, when the user types a third character the box reads abc, and that value
            // flows through the attached Password property to its binding source.
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
