/*
 * Declares three attached properties with no custom handling: an icon string, its size as a
 * double, and extra text.
 */
namespace PackageAssistant.AttachedProperties
{
    public class FonsAwesomeIcon : BaseAttachedProperty<FonsAwesomeIcon, string>
    {
    }
    public class FonsAwesomeIconSize : BaseAttachedProperty<FonsAwesomeIconSize, double>
    {
    }
    public class ExtraText : BaseAttachedProperty<ExtraText, string>
    {
    }
}
