/*
 * Enumerates analytics event types; BACKUPDATA is value zero, so it, not NONE, is the default.
 */
namespace PackageAssistant.Api.Models
{
    public enum AnalyticsEventTypeApiModel
    {
        BACKUPDATA,
        RESTOREDATA,
        TRANSFERDATA,
        CONNECTWIFI,
        QUICKINSTALL,
        NONE,
    }
}
