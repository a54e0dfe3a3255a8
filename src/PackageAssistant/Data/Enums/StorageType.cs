/*
 * Storage location of an item, with None as the value when there is no location.
 */
namespace PackageAssistant.Data.Enums
{
    public enum StorageType
    {
        Internal,
        External,
        None
    }
}
