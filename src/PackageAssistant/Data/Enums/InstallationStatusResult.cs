/*
 * Install outcomes. Successful is zero, so a default value reads as success, and every other
 * member names a distinct non-success outcome.
 */
namespace PackageAssistant.Data.Enums
{
    public enum InstallationStatusResult
    {
        Successful,
        NotEnoughSpace,
        NotSupportedError,
        InternalError,
        RestrictedByUser,
        CorruptedApk,
        VersionDowngrade,
        VerificationFailure,
        OlderSDK,
        UnknownError,
        OperationCanceled,
        CantGetCertificate,
        ServerRestricted,
        SocketError,
        NoMatchingAbis,
        AppAlreadyExists
    }
}
