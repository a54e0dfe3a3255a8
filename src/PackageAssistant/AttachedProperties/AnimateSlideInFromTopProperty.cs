/*
 * Slides and fades the element in from the top when the value is true and out when it is false. On
 * first load the duration is 0, so the element goes straight to its end state; later changes
 * animate over 0.3.
 */
using PackageAssistant.Animations;
using System.Windows;
namespace PackageAssistant.AttachedProperties
{
    public class AnimateSlideInFromTopProperty : AnimateBaseProperty<AnimateSlideInFromTopProperty>
    {
        protected override async void DoAnimation(FrameworkElement element, bool value, bool firstLoad)
        {
            if (value)
            {
                await FrameworkElementAnimations.SlideAndFadeInAsync(element, 
                                        AnimationSlideInDirection.Top, firstLoad, firstLoad ? 0 : 0.3f,false);
            }
            else
            {
                await FrameworkElementAnimations.SlideAndFadeOutAsync(element, 
                                        AnimationSlideInDirection.Top, firstLoad ? 0 : 0.3f, false);
            }
        }
    }
}
