/*
 * Lists the sections of a device page, such as Information and Transfer.
 */
namespace PackageAssistant.Data.Enums
{
    public enum DevicePageType
    {
        Information,
        Transfer,
        GoogleRegistration,
        BackupAndRecovery,
        MarketingOffers,
        Loans
    }
}
