/*
 * Always slides and fades in from the bottom and never out. A false value passes firstLoad as true
 * with duration 0, a true value animates over 0.3, and the real firstLoad flag is ignored.
 */
using PackageAssistant.Animations;
using System.Windows;
namespace PackageAssistant.AttachedProperties
{
    public class AnimateSlideInFromBottomOnLoadProperty : AnimateBaseProperty<AnimateSlideInFromBottomOnLoadProperty>
    {
        protected override async void DoAnimation(FrameworkElement element, bool value, bool firstLoad)
        {
            await FrameworkElementAnimations.SlideAndFadeInAsync(element, 
                                                    AnimationSlideInDirection.Bottom, !value, !value ? 0 : 0.3f, false);
        }
    }
}
