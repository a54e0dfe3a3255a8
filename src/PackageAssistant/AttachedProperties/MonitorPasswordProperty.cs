/*
 * Keeps HasPasswordProperty in step with a PasswordBox while the value is true. The handler is
 * removed before anything else, so repeated true values attach it only once. True updates
 * HasPassword at once and on each change, while false stops the updates and leaves the last value.
 */
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.AttachedProperties
{
    public class MonitorPasswordProperty : BaseAttachedProperty<MonitorPasswordProperty, bool>
    {
        public override void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is PasswordBox passwordBox))
            {
                return;
            }

            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;

            if ((bool)e.NewValue)
            {
                HasPasswordProperty.SetValue(passwordBox);

                passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            HasPasswordProperty.SetValue((PasswordBox)sender);
        }
    }
}
