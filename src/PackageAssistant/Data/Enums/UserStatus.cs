/*
 * Account states. NOT_APPROVED is zero, so an unset status reads as not approved.
 */
namespace PackageAssistant.Data.Enums
{
    public enum UserStatus
    {
        NOT_APPROVED,
        ACTIVE,
        BLOCKED,
        DELETED,
    }
}
