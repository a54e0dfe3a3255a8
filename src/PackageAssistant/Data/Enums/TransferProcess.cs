/*
 * Transfer stages declared from Preparing to Finishing. None is zero, so it is the default before
 * any stage is set.
 */
namespace PackageAssistant.Data.Enums
{
    public enum TransferProcess
    {
        None,
        Preparing,
        Contacts,
        Calls,
        SMS,
        Photos,
        Music,
        Videos,
        Applications,
        RequiredApplications,
        Finishing
    }
}
