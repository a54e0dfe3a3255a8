/*
 * Declares three attached properties with no custom handling: an icon string, its size as a
 * double, and extra text.
 */
namespace PackageAssistant.AttachedProperties
{
    public class FontAwesomeIcon : BaseAttachedProperty<FontAwesomeIcon, string>
    {
    }
    public class FontAwesomeIconSize : BaseAttachedProperty<FontAwesomeIconSize, double>
    {
    }
    public class ExtraText : BaseAttachedProperty<ExtraText, string>
    {
    }
}
