/*
 * Selects the temporary folder kind, Local or RootTemp. Local is zero and the default.
 */
namespace PackageAssistant.Data.Enums
{
    public enum TempFolderType
    {
        Local,
        RootTemp
    }
}
