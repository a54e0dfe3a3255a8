/*
 * Slides and fades the element in from the top when the value is true and out when it is false. It
 * passes true as the final argument, where AnimateSlideInFromTopProperty passes false. First load
 * uses duration 0; later changes use 0.3.
 */
using PackageAssistant.Animations;
using System.Windows;
namespace PackageAssistant.AttachedProperties
{
    public class AnimateSlideInFromTopMarginProperty : AnimateBaseProperty<AnimateSlideInFromTopMarginProperty>
    {
        protected override async void DoAnimation(FrameworkElement element, bool value, bool firstLoad)
        {
            if (value)
            {
                await FrameworkElementAnimations.SlideAndFadeInAsync(element, 
                                                    AnimationSlideInDirection.Top, firstLoad, firstLoad ? 0 : 0.3f, true);
            }
            else
            {
                await FrameworkElementAnimations.SlideAndFadeOutAsync(element, 
                                                    AnimationSlideInDirection.Top, firstLoad ? 0 : 0.3f, true);
            }
        }
    }
}
