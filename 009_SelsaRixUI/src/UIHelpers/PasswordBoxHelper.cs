/*
 * Makes a PasswordBox's password bindable through an attached Password property, because
 * PasswordBox.Password is not a dependency property. Setting Attach to true subscribes to
 * PasswordChanged, so typed text flows into Password, and a binding that sets Password writes the
 * new text into the box. A private IsUpdating flag marks the box-to-property direction, so the
 * change callback does not write the same text back into the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelsaRix.UI.UIHelpers
{
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty PasswordProperty =
          DependencyProperty.RegisterAttached(
              "Password",
              typeof(string),
             typeof(PasswordBoxHelper),
             new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        public static readonly DependencyProperty AttachProperty =
           DependencyProperty.RegisterAttached(
               "Attach",
               typeof(bool),
               typeof(PasswordBoxHelper),
               new PropertyMetadata(false, Attach));

        /// <summary>
        /// Private and only set by HandlePasswordChanged, so bindings cannot see or change it.
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));

        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox)
            {
                return;
            }

            // Removing and then re-adding the handler keeps at most one subscription from this
            // path. It also subscribes a box that never set Attach, once its Password value
            // changes.
            passwordBox.PasswordChanged -= HandlePasswordChanged;

            // When the change came from HandlePasswordChanged, the box already holds this text, so
            // it is left alone.
            if (!GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }

            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox)
            {
                return;
            }

            // The old value is checked first, so going true to false unsubscribes and going false
            // to true subscribes.
            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not PasswordBox passwordBox)
            {
                return;
            }

            // The flag brackets SetPassword because OnPasswordPropertyChanged runs synchronously
            // inside that call and reads the flag there. The callback runs only when the value
            // actually changes.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
