/*
 * Restores backed-up data from a password-protected zip archive to an Android device over ADB, and
 * scans such an archive to summarise what it holds. ScanBackupAsync reads every entry once,
 * decoding each Base64 entry name and sorting it by its first path segment into a BackupSummary.
 * The two recovery methods take a ZipInputStream already positioned on a first entry and advance
 * it themselves with GetNextEntry, so the counts passed in must match the entries that follow in
 * the stream. Media files go to a free path on the device, while APKs are pushed to a temp
 * directory, installed, then removed; progress goes to an optional IProcessReporter.
 */
using ICSharpCode.SharpZipLib.Zip;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI.Interfaces;
using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using SharpAdbClient.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace App
{
    public class RecoveryManager : IRecoveryManager
    {
        private readonly PackageAssistant.DI.Interfaces.IDeviceManager deviceManager;

        private readonly PackageAssistant.DI.Interfaces.ILoggingManager loggingManager;

        /// <summary>
        /// Matches a "(n)" suffix at the very end of a name without extension, capturing the
        /// digits, e.g. "IMG(2)" captures "2"; used to number copies when a target file already
        /// exists.
        /// </summary>
        private readonly Regex copySuffixRegex;

        public RecoveryManager(PackageAssistant.DI.Interfaces.IDeviceManager deviceManager, PackageAssistant.DI.Interfaces.ILoggingManager loggingManager)
        {
            this.deviceManager = deviceManager;
            this.loggingManager = loggingManager;
            copySuffixRegex = new Regex("\\((\\d+)\\)$");
        }

        /// <summary>
        /// Maps a backup entry path to a device path under the storage root picked by the device's
        /// transfer type, then renames it until no file of that name exists on the device.
        /// </summary>
        private string GetUniqueDevicePath(string sourcePath, PackageAssistant.ViewModels.Pages.AndroidDevice device)
        {
            // External is checked first, so a path containing both storage names counts as
            // external.
            string storageName = (sourcePath.Contains(StatusTextExtensions.GetEnumName(StorageType.External)) ? StatusTextExtensions.GetEnumName(StorageType.External) : StatusTextExtensions.GetEnumName(StorageType.Internal));
            // Keeps the part after the last occurrence of the storage name and the separator after
            // it, so "X\S\DCIM\a.jpg" with storage name S gives "DCIM/a.jpg"; backslashes become
            // forward slashes for the device.
            string relativePath = sourcePath.Substring(sourcePath.LastIndexOf(storageName) + storageName.Length + 1).Replace(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // A ".." segment could climb above the storage root on the device, so such entries are
            // rejected; the caller's generic handler logs it and moves to the next file.
            if (ContainsParentSegment(relativePath))
            {
                throw new InvalidDataException("Backup entry path is outside of the storage: " + sourcePath);
            }
            string targetPath = string.Empty;
            StorageTransferType transferType = device.SelectedStorageTransferType.TransferType;
            switch (transferType)
            {
            case StorageTransferType.Internal:
                targetPath = device.InternalStorage + relativePath;
                break;
            case StorageTransferType.External:
                targetPath = device.ExternalStorage + relativePath;
                break;
            // With Bouth, the source path decides the root: entries saved from internal storage go
            // back to internal, all others to external.
            case StorageTransferType.Bouth:
                targetPath = (sourcePath.Contains(StatusTextExtensions.GetEnumName(StorageType.Internal)) ? (device.InternalStorage + relativePath) : (device.ExternalStorage + relativePath));
                break;
            }
            // Each pass asks the device whether the path exists, so "a.jpg" becomes "a(1).jpg",
            // then "a(2).jpg" and so on until a free name is found.
            while (this.deviceManager.CheckIsFileExists(targetPath, device))
            {
                string fileName = Path.GetFileNameWithoutExtension(targetPath);
                string newFileName;
                Match match = this.copySuffixRegex.Match(fileName);
                if (match.Success)
                {
                    int copyNumber = int.Parse(match.Groups[1].Value);
                    copyNumber++;
                    newFileName = this.copySuffixRegex.Replace(fileName, $"({copyNumber})");
                }
                else
                {
                    newFileName = $"{fileName}(1)";
                }
                // Rebuilds the path from the directory up to the last forward slash, the new name
                // and the original extension, so it depends on the forward slashes produced above.
                targetPath = targetPath.Substring(0, targetPath.LastIndexOf(Path.AltDirectorySeparatorChar) + 1) + newFileName + Path.GetExtension(targetPath);
            }
            return targetPath;
        }

        /// <summary>
        /// Splits on both separators and looks for a whole ".." segment: "a/../b" is true, while
        /// "a..b" is false.
        /// </summary>
        private static bool ContainsParentSegment(string path)
        {
            return path.Split('/', '\\').Any(segment => segment == "..");
        }

        public async Task RecoverMediaFiles(ZipInputStream zipInputStream, ZipEntry zipEntry, MediaTypeStats mediaFilesInfo, PackageAssistant.ViewModels.Pages.AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            // The short delay with ConfigureAwait(false) lets the rest of the method continue
            // without the caller's synchronization context.
            await Task.Delay(1).ConfigureAwait(false);
            loggingManager.WriteLogLocalForDevice(device.Serial, "Start " + StatusTextExtensions.GetEnumName(mediaFilesInfo.DeviceDataType) + " recovery", device.Name);
            long processedSize = 0L;
            long recoveredSize = 0L;
            int recoveredCount = 0;
            long totalSize = mediaFilesInfo.Size;
            infoReceiver?.StartProcess(totalSize);
            infoReceiver?.SendNotification($"Counts:(0 : {mediaFilesInfo.Count})");
            // One loop pass per media file; the stream must hold Count consecutive entries of this
            // type starting at zipEntry.
            for (int i = 0; i < mediaFilesInfo.Count; i++)
            {
                try
                {
                    try
                    {
                        string sourcePath = Base64Helper.DecodeBase64(zipEntry.Name);
                        string targetPath = GetUniqueDevicePath(sourcePath, device);
                        // Cancellation is checked after the path is resolved but before any data
                        // is pushed.
                        cancellationToken.ThrowIfCancellationRequested();
                        infoReceiver?.SendNotification($"CurrentFileSize:{zipEntry.Size}");
                        using (ISyncService syncService = SyncGetter.GetSyncService(device.DeviceData))
                        {
                            // Push reads the current entry's data straight from the zip stream, so
                            // it has to run before GetNextEntry moves the stream on.
                            syncService.Push(zipInputStream, targetPath, 0, zipEntry.DateTime, null, cancellationToken);
                        }
                        // Only photos trigger a gallery update, so they show up in the device's
                        // gallery after the push.
                        if (sourcePath.Contains(StatusTextExtensions.GetEnumName(DeviceDataType.Photo)))
                        {
                            await deviceManager.UpdateGalaryAsyncFor(targetPath, device.DeviceData, cancellationToken);
                        }
                        recoveredSize += zipEntry.Size;
                        recoveredCount++;
                    }
                    catch (OperationCanceledException)
                    {
                        infoReceiver?.CompleteProcess(false);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        ExceptionDetails details = new ExceptionDetails(ex, new Dictionary<string, object> { { "Error in recovery to " + device.Name, null } }, "RecoverMediaFiles");
                        loggingManager.WriteLocalForDevice(device.Serial, details, device.Name, true, 15);
                        // Socket, unresponsive-shell and IO errors end the whole restore after a
                        // dialog is shown; any other error is logged and only this file is
                        // skipped.
                        if (ex is SocketException || ex is ShellCommandUnresponsiveException || ex is IOException)
                        {
                            infoReceiver?.CompleteProcess(false);
                            await DialogPresenter.ShowInterferingProgram(null);
                            return;
                        }
                    }
                }
                finally
                {
                    // Runs on success, failure and early return, so processed size always grows
                    // and the stream moves on; on the last pass no entry is read beyond the set.
                    processedSize += zipEntry.Size;
                    infoReceiver?.SendNotification($"Counts:({recoveredCount} : {mediaFilesInfo.Count})");
                    infoReceiver?.SetStatus(processedSize, totalSize, recoveredSize);
                    if (i + 1 < mediaFilesInfo.Count)
                    {
                        zipEntry = zipInputStream.GetNextEntry();
                    }
                }
            }
            infoReceiver?.CompleteProcess(true);
            loggingManager.WriteLogLocalForDevice(device.Serial, "End " + StatusTextExtensions.GetEnumName(mediaFilesInfo.DeviceDataType) + " recovery", device.Name);
        }

        /// <summary>
        /// Installs backed-up apps whose entries sit next to each other in the stream, one group of
        /// APK entries per package, skipping packages already on the device.
        /// </summary>
        public async Task RecoverApplications(ZipInputStream zipInputStream, ZipEntry zipEntry, BackupAppsSummary backupAppsInfo, PackageAssistant.ViewModels.Pages.AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            await Task.Delay(1).ConfigureAwait(false);
            loggingManager.WriteLogLocalForDevice(device.Serial, "Start applications recovery", device.Name);
            IPackageManager packageManager = PackageManagerGetter.Get(device.DeviceData, true);
            long recoveredSize = 0L;
            int recoveredCount = 0;
            long processedSize = 0L;
            int entryIndex = 0;
            // Total APK entries across all apps; GetNextEntry is only called while fewer than this
            // many have been consumed, so the stream never reads past the last APK.
            int totalApks = backupAppsInfo.BackupApps.Values.Select(app => app.Apks.Count).Sum();
            infoReceiver?.StartProcess(backupAppsInfo.Size);
            infoReceiver?.SendNotification($"Counts:(0 : {backupAppsInfo.AppCount})");
            for (int i = 0; i < backupAppsInfo.AppCount; i++)
            {
                // Entry names decode to a path whose second segment is the package name and third
                // the APK file name.
                string[] pathParts = Base64Helper.DecodeBase64(zipEntry.Name).Split(Path.DirectorySeparatorChar);
                string packageName = pathParts[1];
                string apkName = pathParts[2];
                string remotePath = AppConfig.DeviceTempDirectory + apkName;
                // Index just past this package's entries; the error handler uses it to skip
                // whatever the package has left unread.
                int packageEntryEnd = entryIndex + backupAppsInfo.BackupApps[packageName].Apks.Count;
                try
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // Packages already installed are not reinstalled; their entries are
                        // skipped in the else branch so the stream stays aligned.
                        if (!device.InstalledPackagesDictionary.ContainsKey(packageName))
                        {
                            List<RemotePackageInfo> remotePackages = new List<RemotePackageInfo>();
                            foreach (KeyValuePair<string, BackupApkEntry> apkEntry in backupAppsInfo.BackupApps[packageName].Apks)
                            {
                                // Each pass re-reads the current entry's name, since the stream
                                // moves one entry per APK of the package.
                                pathParts = Base64Helper.DecodeBase64(zipEntry.Name).Split(Path.DirectorySeparatorChar);
                                packageName = pathParts[1];
                                apkName = pathParts[2];
                                if (ContainsParentSegment(apkName))
                                {
                                    throw new InvalidDataException("Backup entry name is not a file name: " + apkName);
                                }
                                remotePath = AppConfig.DeviceTempDirectory + apkName;
                                infoReceiver?.SendNotification($"CurrentFileSize:{zipEntry.Size}");
                                remotePackages.Add(new RemotePackageInfo(remotePath, zipEntry.Size, backupAppsInfo.BackupApps[packageName].Apks[apkName].IsMainApk));
                                using (ISyncService syncService = SyncGetter.GetSyncService(device.DeviceData))
                                {
                                    // Each APK is pushed to the device temp directory with mode
                                    // 777 before install.
                                    syncService.Push(zipInputStream, remotePath, 777, zipEntry.DateTime, null, cancellationToken);
                                }
                                entryIndex++;
                                if (entryIndex < totalApks)
                                {
                                    zipEntry = zipInputStream.GetNextEntry();
                                }
                            }
                            // One APK is installed as a normal package; several are installed
                            // together as a split package, then every pushed file is removed.
                            if (remotePackages.Count == 1)
                            {
                                device.InstallRemotePackage(remotePackages[0].RemotePackagePath, packageName, false, true);
                                packageManager.RemoveRemotePackage(remotePath);
                            }
                            else if (remotePackages.Count > 1)
                            {
                                device.InstallRemoteSplitPackage(remotePackages, packageName, false, true);
                                remotePackages.ForEach(package => packageManager.RemoveRemotePackage(package.RemotePackagePath));
                            }
                        }
                        else
                        {
                            for (int j = 0; j < backupAppsInfo.BackupApps[packageName].Apks.Count; j++)
                            {
                                entryIndex++;
                                if (entryIndex < totalApks)
                                {
                                    zipEntry = zipInputStream.GetNextEntry();
                                }
                            }
                        }
                        recoveredSize += backupAppsInfo.BackupApps[packageName].Size;
                        recoveredCount++;
                    }
                    catch (OperationCanceledException)
                    {
                        infoReceiver?.CompleteProcess(false);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        ExceptionDetails details = new ExceptionDetails(ex, new Dictionary<string, object> { { "device", device.GetInfoForErrors() } }, "RecoverApplications");
                        loggingManager.WriteLocalForDevice(device.Serial, details, device.Name, true, 15);
                        // After a failure, the rest of this package's entries are skipped so the
                        // next loop pass starts on the next package's first entry.
                        while (entryIndex < packageEntryEnd)
                        {
                            entryIndex++;
                            if (entryIndex < totalApks)
                            {
                                zipEntry = zipInputStream.GetNextEntry();
                            }
                        }
                        string message = string.Empty;
                        // Socket, unresponsive-shell and no-data errors end the whole restore
                        // after a dialog and a notice; other errors only fail this package.
                        if (ex is SocketException || ex is ShellCommandUnresponsiveException || ex is NoDataException)
                        {
                            await DialogPresenter.ShowInterferingProgram(null);
                            message = device.Localization.ThirdPartyProgramBrokeConnectionWithPhone;
                            infoReceiver?.SendNotification(packageName + ": " + message + ".");
                            infoReceiver?.CompleteProcess(false);
                            return;
                        }
                        // The exception message is parsed as an install result and turned into a
                        // localized text that is shown against the package name.
                        message = StatusTextExtensions.GetLocalizedMessage(StatusTextExtensions.ParseInstallResult(ex.Message));
                        infoReceiver?.SendNotification(packageName + ": " + message + ".");
                    }
                }
                finally
                {
                    // Package size is counted as processed whether the install worked or not;
                    // recovered size only grows on success.
                    processedSize += backupAppsInfo.BackupApps[packageName].Size;
                    infoReceiver?.SendNotification($"Counts:({recoveredCount} : {backupAppsInfo.AppCount})");
                    infoReceiver?.SetStatus(processedSize, backupAppsInfo.Size, recoveredSize);
                }
            }
            infoReceiver?.CompleteProcess(true);
            loggingManager.WriteLogLocalForDevice(device.Serial, "End applications recovery", device.Name);
        }

        /// <summary>
        /// Reads the whole archive once and returns a summary of its data types, media sizes and
        /// apps; on error or cancel it returns a failed result instead of throwing.
        /// </summary>
        public async Task<OperationResult<BackupSummary>> ScanBackupAsync(string backupFilePath, CancellationToken cancellationToken, int delay = 0, IProcessReporter infoReceiver = null)
        {
            await Task.Delay(delay).ConfigureAwait(false);
            loggingManager.WriteLogLocal("Start scanning backup from " + backupFilePath);
            // The total given here is only 1; the later status updates pass the file's length as
            // the total.
            infoReceiver?.StartProcess(1L);
            BackupSummary summary = new BackupSummary();
            FileInfo fileInfo = new FileInfo(backupFilePath);
            long scannedSize = 0L;
            try
            {
                using (FileStream fileStream = File.OpenRead(backupFilePath))
                {
                    using (ZipInputStream zipStream = new ZipInputStream(fileStream))
                    {
                        // The password is derived from the backup file path and must be set before
                        // the first GetNextEntry, so that entries can be read.
                        zipStream.Password = CodeGenerator.GenerateCode(backupFilePath, AppConfig.HashLength);
                        ZipEntry entry;
                        while ((entry = zipStream.GetNextEntry()) != null)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            string entryName = Base64Helper.DecodeBase64(entry.Name);
                            // The data type comes from the name's first segment, or from the whole
                            // name when it has no separator, as for a single SMS or contacts
                            // entry.
                            DeviceDataType dataType = entryName.Contains(Path.DirectorySeparatorChar)
                                ? StatusTextExtensions.ParseDeviceDataType(entryName.Substring(0, entryName.IndexOf(Path.DirectorySeparatorChar)))
                                : StatusTextExtensions.ParseDeviceDataType(entryName);
                            // Media entries add their size to the summary per type, while app
                            // entries also register the package and APK from the decoded name;
                            // types not listed are counted in scanned size only.
                            switch (dataType)
                            {
                            case DeviceDataType.SMS:
                                summary.DataTypes.Add(DeviceDataType.SMS);
                                break;
                            case DeviceDataType.CallHistory:
                                summary.DataTypes.Add(DeviceDataType.CallHistory);
                                break;
                            case DeviceDataType.Contacts:
                                summary.DataTypes.Add(DeviceDataType.Contacts);
                                break;
                            case DeviceDataType.Photo:
                                summary.AddMediaFile(DeviceDataType.Photo, entry.Size);
                                break;
                            case DeviceDataType.Video:
                                summary.AddMediaFile(DeviceDataType.Video, entry.Size);
                                break;
                            case DeviceDataType.Audio:
                                summary.AddMediaFile(DeviceDataType.Audio, entry.Size);
                                break;
                            case DeviceDataType.Applications:
                                summary.DataTypes.Add(DeviceDataType.Applications);
                                summary.AddBackupApp(entryName, entry.Size);
                                break;
                            }
                            scannedSize += entry.Size;
                            infoReceiver?.SetStatus(scannedSize, fileInfo.Length, scannedSize);
                        }
                    }
                }
                string foundDataTypes = string.Join(", ", summary.DataTypes);
                loggingManager.WriteLogLocal("Found data types: " + foundDataTypes);
                loggingManager.WriteLogLocal("End scanning backup. Found data types: " + foundDataTypes);
            }
            catch (OperationCanceledException)
            {
                // Unlike the recovery methods, cancellation here is turned into a failed result
                // rather than rethrown.
                infoReceiver?.CompleteProcess(false);
                return new OperationResult<BackupSummary>("Operation was canceled");
            }
            catch (Exception ex)
            {
                infoReceiver?.SendNotification(ex.Message);
                ExceptionDetails details = new ExceptionDetails(ex, new Dictionary<string, object> { { "Error while backup scan", null } }, "ScanBackupAsync");
                loggingManager.WriteLocal(details, true, 15);
                // A ZipException brings up the backup-not-found dialog; every other error is
                // reported as a damaged archive.
                if (ex is ZipException)
                {
                    await DialogPresenter.ShowBackupNotFound();
                }
                else
                {
                    await DialogPresenter.ShowDamagedArchive();
                }
                // The failed result carries the formatted exception details that were also written
                // to the log.
                return new OperationResult<BackupSummary>(details.FormattedData);
            }
            // Success is reported only after the whole archive has been read without error.
            infoReceiver?.CompleteProcess(true);
            return new OperationResult<BackupSummary>(summary);
        }
    }
}
