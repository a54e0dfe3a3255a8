/*
 * Enumerates the four slide-in directions; Left is the zero value and so the default.
 */
namespace PackageAssistant.Animations;

public enum AnimationSlideInDirection
{
    Left,
    Right,
    Top,
    Bottom,
}
