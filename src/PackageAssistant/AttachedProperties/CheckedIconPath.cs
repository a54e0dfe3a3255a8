/*
 * Declares two string attached properties with no handling of their own.
 */
namespace PackageAssistant.AttachedProperties
{
    public class CheckedIconPath : BaseAttachedProperty<CheckedIconPath, string>
    {
    }
    public class UncheckedIconPath : BaseAttachedProperty<UncheckedIconPath, string>
    {
    }
}
