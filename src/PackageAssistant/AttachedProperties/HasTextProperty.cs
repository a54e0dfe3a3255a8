/*
 * Sets HasText to whether the TextBox's text is non-empty; the sender must be a TextBox or the
 * cast throws.
 */
using System.Windows;
using System.Windows.Controls;
namespace PackageAssistant.AttachedProperties
{
    public class HasTextProperty : BaseAttachedProperty<HasTextProperty, bool>
    {
        public static void SetValue(DependencyObject sender)
        {
            BaseAttachedProperty<HasTextProperty, bool>.SetValue(sender, ((TextBox)sender).Text.Length > 0);
        }
    }
}
