/*
 * Declares a string attached property with no handling of its own.
 */
namespace PackageAssistant.AttachedProperties
{
    public class IsDataErrorProperty : BaseAttachedProperty<IsDataErrorProperty, string>
    {
    }
}
