/*
 * Sets HasPassword from the length of SecurePassword, so only the character count is checked and
 * no plain-text string is made.
 */
using System.Windows;
using System.Windows.Controls;
namespace PackageAssistant.AttachedProperties
{
    public class HasPasswordProperty : BaseAttachedProperty<HasPasswordProperty, bool>
    {
        public static void SetValue(DependencyObject sender)
        {
            SetValue(sender, ((PasswordBox)sender).SecurePassword.Length > 0);
        }
    }
}
