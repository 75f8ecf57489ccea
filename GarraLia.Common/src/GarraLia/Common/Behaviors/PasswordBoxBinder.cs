/*
 * Lets a PasswordBox's password take part in data binding through the attached Password property,
 * which binds two-way by default. Setting Password pushes the value into the box; with Enabled
 * true, every PasswordChanged event copies the box's text back into Password and so on to the
 * bound source. The two directions are independent: without Enabled the source can still fill the
 * box, but typing is not reported back.
 */
using System.Windows;

namespace GarraLia.Common.Behaviors
{
    public class PasswordBoxBinder
    {
        #region Enabled Property

        // Using a DependencyProperty as the backing store for Enabled.  This enables animation, styling, binding, 
        // etc...
        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(PasswordBoxBinder),
                new UIPropertyMetadata(false, EnabledChanged));

        [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.PasswordBox))]
        public static bool GetEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnabledProperty);
        }

        public static void SetEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(EnabledProperty, value);
        }
        #endregion

        /// <summary>
        /// Subscribes only on a false-to-true change and unsubscribes only on true-to-false, so a
        /// box never listens twice.
        /// </summary>
        private static void EnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = o as System.Windows.Controls.PasswordBox;
            if (passwordBox == null) return;

            var oldValue = (bool)e.OldValue;
            var newValue = (bool)e.NewValue;

            if (oldValue && !newValue)
            {
                passwordBox.PasswordChanged -= passwordBox_PasswordChanged;
            }

            if (newValue && !oldValue)
            {
                passwordBox.PasswordChanged += passwordBox_PasswordChanged;
            }
        }

        #region Password Property

        // Using a DependencyProperty as the backing store for Password.  This enables animation, styling, binding, 
        // etc...
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password", typeof(string), typeof(PasswordBoxBinder),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PasswordChanged));

        [AttachedPropertyBrowsableForType(typeof(System.Windows.Controls.PasswordBox))]
        public static string GetPassword(DependencyObject obj)
        {
            return (string)obj.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject obj, string value)
        {
            obj.SetValue(PasswordProperty, value);
        }

        private static void PasswordChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // This event regards to the source property changed (instead of target property as before)

            var passwordBox = o as System.Windows.Controls.PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            // Don't modify current password, since user has already been typing
            var newPassword = (string)e.NewValue;
            // A value that came from the box through passwordBox_PasswordChanged already matches,
            // so nothing is written back. Otherwise writing the box raises PasswordChanged, whose
            // SetPassword finds the value unchanged and ends the round trip.
            if (passwordBox.Password != newPassword)
            {
                passwordBox.Password = newPassword;
            }
        }

        private static void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as System.Windows.Controls.PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            // Updates the attached property, which under its default two-way binding passes the
            // text on to the source.
            SetPassword(passwordBox, passwordBox.Password);
        }
        #endregion
    }

}
