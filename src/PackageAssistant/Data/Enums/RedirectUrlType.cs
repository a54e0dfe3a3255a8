/*
 * Kinds of redirect link. NONE is zero, so it is the default value.
 */
namespace PackageAssistant.Data.Enums
{
    public enum RedirectUrlType
    {
        NONE,
        ADMITAD,
        GOOGLE_PLAY,
    }
}
