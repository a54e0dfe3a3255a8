/*
 * Fallback flags for Win32 monitor lookup, based on uint to match the native DWORD.
 */
namespace PackageAssistant.Utils
{
    public enum MonitorOptions : uint
    {
        MONITOR_DEFAULTTONULL = 0x00000000,
        MONITOR_DEFAULTTOPRIMARY = 0x00000001,
        MONITOR_DEFAULTTONEAREST = 0x00000002
    }
}
