/*
 * Keeps HasTextProperty in step with a TextBox's text while the value is true. The handler is
 * always removed first, so setting true again never attaches it twice. True updates HasText at
 * once and on every edit, while false leaves HasText at its last value.
 */
using System.Windows;
using System.Windows.Controls;

namespace PackageAssistant.AttachedProperties
{
    public class MonitorTextProperty : BaseAttachedProperty<MonitorTextProperty, bool>
    {
        public override void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            textBox.TextChanged -= TextBox_TextChanged;

            if ((bool)e.NewValue)
            {
                HasTextProperty.SetValue(textBox);
                
                textBox.TextChanged += TextBox_TextChanged;
            }
        }
        
        private void TextBox_TextChanged(object sender, RoutedEventArgs e)
        {
            HasTextProperty.SetValue((TextBox) sender);
        }
    }
}
