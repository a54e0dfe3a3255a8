/*
 * Writes backup data from an Android device into a ZipOutputStream supplied by the caller.
 * Contacts, call history and SMS are fetched as text through the device manager and stored as one
 * entry each. Photos, videos, audio and application packages are pulled file by file over the ADB
 * sync service straight into the open zip entry. Every entry name goes through
 * Base64Helper.EncodeBase64, and each method appends to the shared stream after the entries
 * already written. The file and app loops drive an optional IProcessReporter in a fixed order:
 * StartProcess with the total byte count, then a "Counts:" notification and SetStatus after each
 * item, and finally CompleteProcess with success or failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using System.Threading;

using PackageAssistant.Data.Enums;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;

using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using SharpAdbClient;
using SharpAdbClient.Exceptions;

namespace App
{
    /// <summary>
    /// Holds no backup state between calls; per-run counters are locals, so the same instance can
    /// back up into different streams one after another.
    /// </summary>
    public class BackupManager : IBackupManager
    {
        private readonly IDeviceManager _deviceManager;
        private readonly ILoggingManager _loggingManager;

        public BackupManager(IDeviceManager deviceManager, ILoggingManager loggingManager)
        {
            _deviceManager = deviceManager;
            _loggingManager = loggingManager;
        }

        /// <summary>
        /// Despite its name, filePath is the text content itself and is written as the entry body;
        /// fileName becomes the encoded entry name. Returns false after logging any error other
        /// than cancellation, though the public callers ignore the result.
        /// </summary>
        private async Task<bool> BackupTextDataToZipAsync(string filePath, ZipOutputStream zipOutputStream, string fileName, CancellationToken cancellationToken)
        {
            // With ConfigureAwait(false), the synchronous zip writing that follows resumes without
            // the caller's synchronization context.
            await Task.Delay(1).ConfigureAwait(false);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var entry = new ZipEntry(Base64Helper.EncodeBase64(fileName));

                zipOutputStream.PutNextEntry(entry);

                // The writer is flushed and the MemoryStream rewound before copying; without Flush
                // the buffered text would not yet be in the stream, and without the rewind the
                // copy would read nothing.
                using (var stream = new MemoryStream())
                using (var writer = new StreamWriter(stream))
                {
                    writer.Write(filePath);
                    writer.Flush();
                    stream.Position = 0;

                    StreamUtils.Copy(stream, zipOutputStream, new byte[4096]);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown untouched so it reaches the caller instead of being
                // logged as a failure.
                throw;
            }
            catch (Exception e)
            {
                var saveException = new ExceptionDetails(e, new Dictionary<string, object>
                {
                    { $"Error while backing up {fileName}", fileName }
                }, "BackupTextDataToZipAsync");
                _loggingManager.WriteLocal(saveException, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared worker for the media methods. It optionally narrows the list to the device's
        /// selected storage type, then pulls each file into its own zip entry. Errors on one file
        /// are logged and skipped, except connection-type errors, which end the whole run.
        /// </summary>
        private async Task BackupFilesToZipAsync(AndroidDevice device, ParsedDeviceFile[] dataToBackup, DeviceDataType deviceDataType, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            await Task.Delay(1).ConfigureAwait(false);

            var backupDataFolder = deviceDataType.GetEnumName();

            _loggingManager.WriteLogLocalForDevice(device.Serial, $"Start backing up {backupDataFolder}", device.Name);

            long allSize = 0,
                 mySize = 0;

            int count = 0;

            // A StorageType of None means no storage filter is applied; otherwise only files on
            // the selected storage are backed up.
            var type = device.SelectedStorageTransferType.TransferType.ToStorageType();
            if (type != StorageType.None)
                dataToBackup = dataToBackup.Where(x => x.StorageType == type).ToArray();

            // The total is taken after filtering, so progress percentages match the files actually
            // attempted.
            long totalSize = dataToBackup.Sum(x => x.FileSize);

            infoReceiver?.StartProcess(totalSize);
            infoReceiver?.SendNotification(string.Format("Counts:(0 : {0})", dataToBackup.Length));

            for (int i = 0; i < dataToBackup.Length; i++)
            {
                // The device path is plain string concatenation with no separators added, so the
                // storage path and SubPath must already end with one.
                var fileSourcePath = device.GetStoragePathBy(dataToBackup[i].StorageType) + dataToBackup[i].SubPath + dataToBackup[i].FileName;

                // Builds the archive path folder/storage/SubPath/FileName and then normalizes
                // separators. For example, on Windows, SubPath "DCIM/Camera/" with file "a.jpg"
                // under storage S ends up as "folder\S\DCIM\Camera\a.jpg".
                var deviceBackupFolder = Path.Combine(backupDataFolder, dataToBackup[i].StorageType.ToString(),
                                                                        dataToBackup[i].SubPath,
                                                                        dataToBackup[i].FileName)
                                                                        .Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var entry = new ZipEntry(Base64Helper.EncodeBase64(deviceBackupFolder));

                    // The entry is opened before the pull, so Pull streams the file's bytes
                    // directly into this entry.
                    zipOutputStream.PutNextEntry(entry);
                    infoReceiver?.SendNotification("CurrentFileSize:" + dataToBackup[i].FileSize);

                    // A new sync service is obtained for each file and disposed right after its
                    // pull.
                    using (var syncService = SyncGetter.GetSyncService(device.DeviceData))
                        syncService.Pull(fileSourcePath, zipOutputStream, null, cancellationToken);

                    // mySize and count grow only on success, while allSize in the finally block
                    // grows for every attempt.
                    mySize += dataToBackup[i].FileSize;
                    count++;
                }
                catch (OperationCanceledException)
                {
                    infoReceiver?.CompleteProcess(false);
                    throw;
                }
                catch (Exception e)
                {
                    var saveException = new ExceptionDetails(e, new Dictionary<string, object>
                    {
                        { $"FIRST!!! Error in backing up {backupDataFolder} async", deviceBackupFolder }
                    }, "BackupFilesToZipAsync");
                    _loggingManager.WriteLocalForDevice(device.Serial, saveException, device.Name, true);

                    // These exception types abort the remaining files. The dialog is shown, the
                    // reporter is marked failed and the method returns without writing the "End"
                    // log; any other exception just moves on to the next file.
                    if (e is System.Net.Sockets.SocketException || e is ShellCommandUnresponsiveException || e is NoDataException)
                    {
                        await DialogPresenter.ShowInterferingProgram(null);
                        infoReceiver?.CompleteProcess(false);
                        return;
                    }
                }
                finally
                {
                    // The finally block also runs on the early return and on the cancellation
                    // rethrow. For example, with files of 10, 20 and 30 bytes where the second
                    // fails, the loop ends with allSize 60, mySize 40 and count 2.
                    allSize += dataToBackup[i].FileSize;
                    infoReceiver?.SendNotification($"Counts:({count} : {dataToBackup.Length})");
                    infoReceiver?.SetStatus(allSize, totalSize, mySize);
                }
               
            }

            infoReceiver?.CompleteProcess(true);
            _loggingManager.WriteLogLocalForDevice(device.Serial, $"End backing up {backupDataFolder}", device.Name);
        }

        /// <summary>
        /// Logs start and end around fetching the contacts text, and writes an entry only when the
        /// result carries no message. If a message is present, nothing is added to the zip but both
        /// log lines are still written.
        /// </summary>
        public async Task BackupContacts(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            _loggingManager.WriteLogLocalForDevice(device.Serial, $"Start backing up {DeviceDataType.Contacts.GetEnumName()}", device.Name);

            var result = await _deviceManager.GetContactsAsync(device, cancellationToken, infoReceiver);
            if (result.IsMessageEmpty)
                await BackupTextDataToZipAsync(result.Data, zipOutputStream, DeviceDataType.Contacts.GetEnumName(), cancellationToken);

            _loggingManager.WriteLogLocalForDevice(device.Serial, $"End backing up {DeviceDataType.Contacts.GetEnumName()}", device.Name);
        }

        /// <summary>
        /// Same flow as BackupContacts, using the call history text and entry name.
        /// </summary>
        public async Task BackupCallHistory(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            _loggingManager.WriteLogLocalForDevice(device.Serial, $"Start backing up {DeviceDataType.CallHistory.GetEnumName()}", device.Name);

            var result = await _deviceManager.GetCallHistoryAsync(device, cancellationToken, infoReceiver);
            if (result.IsMessageEmpty)
                await BackupTextDataToZipAsync(result.Data, zipOutputStream, DeviceDataType.CallHistory.GetEnumName(), cancellationToken);

            _loggingManager.WriteLogLocalForDevice(device.Serial, $"End backing up {DeviceDataType.CallHistory.GetEnumName()}", device.Name);
        }

        /// <summary>
        /// Same flow as BackupContacts, using the SMS text and entry name.
        /// </summary>
        public async Task BackupSms(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            _loggingManager.WriteLogLocalForDevice(device.Serial, $"Start backing up {DeviceDataType.SMS.GetEnumName()}", device.Name);

            var result = await _deviceManager.GetSMSAsync(device, cancellationToken, infoReceiver);
            if (result.IsMessageEmpty)
                await BackupTextDataToZipAsync(result.Data, zipOutputStream, DeviceDataType.SMS.GetEnumName(), cancellationToken);

            _loggingManager.WriteLogLocalForDevice(device.Serial, $"End backing up {DeviceDataType.SMS.GetEnumName()}", device.Name);
        }

        /// <summary>
        /// Start and end logging happen inside BackupFilesToZipAsync, so when the file list carries
        /// a message nothing is logged, written or reported.
        /// </summary>
        public async Task BackupPhotos(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            var photoFilesResult = await _deviceManager.GetPhotoFilesAsync(device, cancellationToken, infoReceiver);
            if (photoFilesResult.IsMessageEmpty)
                await BackupFilesToZipAsync(device, photoFilesResult.Data, DeviceDataType.Photo, zipOutputStream, cancellationToken, infoReceiver);
        }

        public async Task BackupVideos(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            var videoFilesResult = await _deviceManager.GetVideoFilesAsync(device, cancellationToken, infoReceiver);
            if (videoFilesResult.IsMessageEmpty)
                await BackupFilesToZipAsync(device, videoFilesResult.Data, DeviceDataType.Video, zipOutputStream, cancellationToken, infoReceiver);
        }

        public async Task BackupAudio(AndroidDevice device, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            var audioFilesResult = await _deviceManager.GetAudioFilesAsync(device, cancellationToken, infoReceiver);
            if (audioFilesResult.IsMessageEmpty)
                await BackupFilesToZipAsync(device, audioFilesResult.Data, DeviceDataType.Audio, zipOutputStream, cancellationToken, infoReceiver);
        }

        /// <summary>
        /// Stores each application under Applications/&lt;package&gt;, with the main APK named
        /// after the package plus AppConfig.ApkExtension and any split APKs kept under their device
        /// file names. Progress is measured in each app's FullSize, not per file.
        /// </summary>
        public async Task BackupApplicationsAsync(AndroidDevice device, List<InstalledApkPAHelperModel> applications, ZipOutputStream zipOutputStream, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            await Task.Delay(1).ConfigureAwait(false);

            _loggingManager.WriteLogLocalForDevice(device.Serial, $"Start backing up Apps", device.Name);

            long allSize = 0,
                mySize = 0;
            int count = 0;


            long totalSize = applications.Sum(x => x.FullSize);
            infoReceiver?.StartProcess(totalSize);

            infoReceiver?.SendNotification($"Counts:(0 : {applications.Count})");

            foreach (var item in applications)
            {
                // Path.Combine inserts the platform separator, so entry names built on Windows
                // contain backslashes before encoding.
                string appFolder = Path.Combine(DeviceDataType.Applications.GetEnumName(), item.PackageName);

                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var entry = new ZipEntry(Base64Helper.EncodeBase64(Path.Combine(appFolder, item.PackageName + AppConfig.ApkExtension)));

                    zipOutputStream.PutNextEntry(entry);

                    using (var syncService = SyncGetter.GetSyncService(device.DeviceData))
                        syncService.Pull(item.MainFile.filePath, zipOutputStream, null, cancellationToken);

                    // Split files share one try block with the main APK, so a failure on any split
                    // counts the whole app as failed.
                    if (item.IsSplitApk)
                    {
                        foreach (var split in item.SplitFiles)
                        {
                            // Only the file name of each split is kept, so two splits with the
                            // same name in different device folders would produce identical entry
                            // names.
                            var splitEntry = new ZipEntry(Base64Helper.EncodeBase64(Path.Combine(appFolder, Path.GetFileName(split.filePath))));

                            zipOutputStream.PutNextEntry(splitEntry);

                            using (var syncService = SyncGetter.GetSyncService(device.DeviceData))
                                syncService.Pull(split.filePath, zipOutputStream, null, cancellationToken);
                        }
                    }

                    // FullSize is added once per app, after the main file and all splits were
                    // pulled.
                    mySize += item.FullSize;

                    count++;
                }
                catch (OperationCanceledException)
                {
                    infoReceiver?.CompleteProcess(false);
                    throw;
                }
                catch (Exception e)
                {
                    ExceptionDetails bse = new ExceptionDetails(e, new Dictionary<string, object>
                    {
                        {"device", device.GetInfoForErrors()}
                    }, "BackupApplicationsAsync");
                    _loggingManager.WriteLocalForDevice(device.Serial, bse, device.Name, true);

                    string textProblem = string.Empty;
                    // Connection-type errors stop the whole run after notifying the reporter with
                    // the localized reason; later apps are not attempted.
                    if (e is System.Net.Sockets.SocketException || e is ShellCommandUnresponsiveException || e is NoDataException)
                    {
                        await DialogPresenter.ShowInterferingProgram(null);
                        textProblem = device.Localization.ThirdPartyProgramBrokeConnectionWithPhone;
                        infoReceiver?.SendNotification(item.Name + " (" + item.PackageName + "): " + textProblem + ".");
                        infoReceiver?.CompleteProcess(false);
                        return;
                    }
                    else
                    {
                        // Other errors have their message parsed as an install result and turned
                        // into localized text, which is reported before the loop continues with
                        // the next app.
                        textProblem = e.Message.ParseInstallResult().GetLocalizedMessage();
                    }

                    infoReceiver?.SendNotification(item.Name + " (" + item.PackageName + "): " + textProblem + ".");
                }
                finally
                {
                    // Runs for every app, including the failing one, so allSize reaches totalSize
                    // once the loop finishes normally.
                    allSize += item.FullSize;

                    infoReceiver?.SendNotification(string.Format("Counts:({0} : {1})", count, applications.Count));

                    infoReceiver?.SetStatus(allSize, totalSize, mySize);
                }

            }

            infoReceiver?.CompleteProcess(true);
            _loggingManager.WriteLogLocalForDevice(device.Serial, $"End backing up Apps", device.Name);
        }
    }
}
