/*
 * Declares restore from a backup zip: scanning a file into an OperationResult of BackupSummary,
 * then recovering media or applications from a ZipInputStream and ZipEntry onto a device.
 */
using App;
using ICSharpCode.SharpZipLib.Zip;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface IRecoveryManager
    {
        Task RecoverMediaFiles(ZipInputStream zipInputStream, ZipEntry zipEntry, MediaTypeStats mediaFilesInfo, AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task RecoverApplications(ZipInputStream zipInputStream, ZipEntry zipEntry, BackupAppsSummary backupAppsInfo, AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        /// <summary>
        /// delay defaults to 0 and infoReceiver to null, so a plain call needs only the path and
        /// token.
        /// </summary>
        Task<OperationResult<BackupSummary>> ScanBackupAsync(string backupFilePath, CancellationToken cancellationToken, int delay = 0, IProcessReporter infoReceiver = null);
    }
}
