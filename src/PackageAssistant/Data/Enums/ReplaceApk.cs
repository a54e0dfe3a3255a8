/*
 * Chooses how replacing an APK is decided, and AsUserChose leaves the decision to the user.
 */
namespace PackageAssistant.Data.Enums
{
    public enum ReplaceApk
    {
        Replase,
        NotReplase,
        AsUserChose,
    }
}
