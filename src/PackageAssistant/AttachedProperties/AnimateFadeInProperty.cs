/*
 * Fades the element in when the value is true and out when it is false. On first load the duration
 * is 0, so the element simply takes its final state; later changes fade over 0.3.
 */
using PackageAssistant.Animations;
using System.Windows;
namespace PackageAssistant.AttachedProperties
{
    public class AnimateFadeInProperty : AnimateBaseProperty<AnimateFadeInProperty>
    {
        protected override async void DoAnimation(FrameworkElement element, bool value, bool firstLoad)
        {
            if (value)
            {
                await FrameworkElementAnimations.FadeInAsync(element, firstLoad, firstLoad ? 0 : 0.3f);
            }
            else
            {
                await FrameworkElementAnimations.FadeOutAsync(element, firstLoad ? 0 : 0.3f);
            }
        }
    }
}
