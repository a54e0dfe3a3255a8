/*
 * Selects which icon a message shows, either Warning or Info.
 */
namespace PackageAssistant.Data.Enums
{
    public enum MessageIconType
    {
        Warning,
        Info,
    }
}
