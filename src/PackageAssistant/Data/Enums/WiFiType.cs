/*
 * Wi-Fi security kinds for a network, with Open as the unsecured option.
 */
namespace PackageAssistant.Data.Enums
{
    public enum WiFiType
    {
        Wpe,
        Wpa,
        Open
    }
}
