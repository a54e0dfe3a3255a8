/*
 * Names the data categories of a device transfer, bracketed by Preparing and Completion, with None
 * as the last value.
 */
namespace PackageAssistant.Data.Enums
{
    public enum DeviceDataType
    {
        Preparing,
        Contacts,
        CallHistory,
        SMS,
        Video,
        Audio,
        Photo,
        Applications,
        ViberWhatsApp,
        Completion,
        None,
        APK,
        APK_AND_DATA
    }
}
