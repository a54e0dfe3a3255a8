/*
 * Declares progress reporting for one file download: a readable and settable
 * ExtendedDownloadStatus, percentage updates, and a completion call.
 */
using PackageAssistant.Data.Enums;

namespace App
{
    internal interface IDownloadProgressReporter
    {
        ExtendedDownloadStatus GetCurrentDownloadStatus();
        void SetCurrentDownloadStatus(ExtendedDownloadStatus downloadStatus);
        void AddOnePercent();
        void SetPercentageProgress(double percentageProgress);
        void CompleteDownloadFile();
    }
}
