/*
 * Makes an Image fade in each time a binding updates its target, and does not use the base class's
 * load tracking. OnValueUpdated is replaced whole: true attaches a TargetUpdated handler and false
 * detaches it. Elements that are not an Image are ignored.
 */
using PackageAssistant.Animations;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PackageAssistant.AttachedProperties
{
    public class FadeInImageOnLoadProperty : AnimateBaseProperty<FadeInImageOnLoadProperty>
    {
        public override void OnValueUpdated(DependencyObject sender, object value)
        {
            if (!(sender is Image element)) 
                return;

            if ((bool)value)
            {
                element.TargetUpdated += Image_TargetUpdatedAsync;
            }
            else
            {
                element.TargetUpdated -= Image_TargetUpdatedAsync;
            }
            
        }

        private async void Image_TargetUpdatedAsync(object sender, DataTransferEventArgs e)
        {
            await FrameworkElementAnimations.FadeInAsync(sender as Image, false, 0.3f);
        }
    }
}
