/*
 * Enumerates page transition animations, with None as the zero value and so the default.
 */
namespace PackageAssistant.Animations;

public enum PageAnimation
{
    None,
    SlideAndFadeInFromRight,
    SlideAndFadeOutToLeft,
    SlideAndFadeOutToRight,
}
