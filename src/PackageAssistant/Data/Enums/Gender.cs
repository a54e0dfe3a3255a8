/*
 * Male is zero and therefore the default, so an unset field reads as Male rather than Unselected.
 */
namespace PackageAssistant.Data.Enums
{
    public enum Gender
    {
        Male,
        Female,
        Unselected
    }
}
