/*
 * Declares a bool attached property with no handling of its own.
 */
namespace PackageAssistant.AttachedProperties
{
    public class IsBusyProperty : BaseAttachedProperty<IsBusyProperty, bool>
    {
    }
}
