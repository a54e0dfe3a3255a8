/*
 * Declares a bool attached property that adds no behaviour of its own.
 */
namespace PackageAssistant.AttachedProperties
{
    public class IsSwitchedOn : BaseAttachedProperty<IsSwitchedOn, bool>
    {
        
    }
}
