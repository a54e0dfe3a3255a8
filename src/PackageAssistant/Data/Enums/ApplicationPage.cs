/*
 * Lists the top-level pages the application can display, from Login to Device.
 */
namespace PackageAssistant.Data.Enums
{
    public enum ApplicationPage
    {
        Login,
        ChangePassword,
        NoDevices,
        Device,
        RecoverPassword,
    }
}
