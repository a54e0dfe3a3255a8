/*
 * Declares a bool attached property with no handling of its own.
 */
namespace PackageAssistant.AttachedProperties
{
    public class RunAnimation : BaseAttachedProperty<RunAnimation, bool>
    {
    }
}
