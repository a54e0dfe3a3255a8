/*
 * Download outcomes. Values 6 and 10 are skipped, so InternalError is 7, InsufficientPermission is
 * 11 and None is 13.
 */
namespace PackageAssistant.Data.Enums
{
    public enum ExtendedDownloadStatus
    {
        NotStarted,
        Downloading,
        Completed,
        Failed,
        FileAlreadyExists,
        TimeoutHasBeenReached,
        InternalError = 7,
        Interrupted,
        Corrupted,
        InsufficientPermission = 11,
        NoConnection,
        None
    }
}
