/*
 * Starts a marquee on the element whatever the value, with 0 on first load and 3 afterwards; the
 * returned task is not awaited.
 */
using PackageAssistant.Animations;
using System.Windows;
namespace PackageAssistant.AttachedProperties
{
    public class AnimateMarqueeProperty : AnimateBaseProperty<AnimateMarqueeProperty>
    {
        protected override void DoAnimation(FrameworkElement element, bool value, bool firstLoad)
        {
            FrameworkElementAnimations.MarqueeAsync(element, 
                firstLoad ? 0 : 3f);
        }
    }
}
