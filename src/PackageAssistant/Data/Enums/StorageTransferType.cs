/*
 * Which device storage a transfer covers, with Bouth as the third option after Internal and
 * External.
 */
namespace PackageAssistant.Data.Enums
{
    public enum StorageTransferType
    {
        Internal,
        External,
        Bouth
    }
}
