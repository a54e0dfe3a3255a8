/*
 * Any value change on a Control adds a Loaded handler that focuses the control. The new value is
 * never read, so setting false also leads to focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.AttachedProperties
{
    public class IsFocusedProperty : BaseAttachedProperty<IsFocusedProperty, bool>
    {
        public override void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Control control))
            {
                return;
            }
            control.Loaded += (s, se) =>
            {
                control.Focus();
            };
        }
    }
}
