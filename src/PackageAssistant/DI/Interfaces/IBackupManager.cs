/*
 * Declares backups of one Android device into a caller-owned ZipOutputStream: contacts, call
 * history, SMS, photos, videos, audio and a chosen list of installed applications. Every method
 * takes a CancellationToken and an optional IProcessReporter that defaults to null.
 */
using App;
using ICSharpCode.SharpZipLib.Zip;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface IBackupManager
    {
        /// <summary>
        /// A ZipOutputStream writes one entry at a time, so backup calls that share a stream should
        /// be awaited one after another rather than run together.
        /// </summary>
        Task BackupContacts(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task BackupCallHistory(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task BackupSms(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task BackupPhotos(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task BackupVideos(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task BackupAudio(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task BackupApplicationsAsync(AndroidDevice device, List<InstalledApkPAHelperModel> applications, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
    }
}
