// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the phone's
// package manager as the host drives it. Installs go through the simulated phone's pm, which
// checks the APK and answers pm's "Success" or "Failure [INSTALL_...]"; a failure is thrown with
// that text. The backup routes install the APKs on the phone and report per package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SharpAdbClient.Exceptions;

namespace SharpAdbClient.DeviceCommands
{
    public class RemotePackageInfo
    {
        public string RemotePackagePath { get; }
        public long Size { get; }
        public bool IsMain { get; }

        public RemotePackageInfo(string path, long size, bool isMain)
        {
            RemotePackagePath = path;
            Size = size;
            IsMain = isMain;
        }
    }

    public interface IPackageManager
    {
        void InstallPackage(string packageFilePath, bool reinstall);
        void InstallRemotePackage(string remoteFilePath, bool reinstall);
        void InstallRemoteSplitPackage(List<RemotePackageInfo> remotePackages, bool reinstall);
        void RemoveRemotePackage(string remoteFilePath);
        void UninstallPackage(string packageName);
        Task UninstallPackageAsync(string packageName);
        /// <summary>Installed packages: name and path of the base APK.</summary>
        Dictionary<string, string> GetPackageNames();
        Task<IDictionary<string, IBackupableApkInfo>> BackupAsyncFor(IApkFile[] apkFiles, string adbPath, string folderPath, IBackupProgressReceiver receiver, CancellationToken cancellationToken);
        Task<IDictionary<string, IBackupableApkInfo>> MIUIBackupAsyncFor(IApkFile[] apkFiles, string internalStorage, string folderPath, IBackupProgressReceiver receiver, CancellationToken cancellationToken);
    }

    public static class PackageManagerGetter
    {
        public static IPackageManager Get(DeviceData device, bool thirdPartyOnly) => new PackageManager(device, thirdPartyOnly);
    }

    internal class PackageManager : IPackageManager
    {
        private const string TempDirectory = "/data/local/tmp/";

        private readonly DeviceData _device;
        private readonly bool _thirdPartyOnly;

        public PackageManager(DeviceData device, bool thirdPartyOnly)
        {
            _device = device;
            _thirdPartyOnly = thirdPartyOnly;
        }

        public void InstallPackage(string packageFilePath, bool reinstall)
        {
            ThrowOnFailure(InstallLocal(packageFilePath, reinstall));
        }

        public void InstallRemotePackage(string remoteFilePath, bool reinstall) => ThrowOnFailure(Phone.Get(_device).Install(new[] { remoteFilePath }, reinstall, false));

        public void InstallRemoteSplitPackage(List<RemotePackageInfo> remotePackages, bool reinstall)
        {
            string[] remoteFiles = remotePackages.OrderByDescending(package => package.IsMain).Select(package => package.RemotePackagePath).ToArray();
            ThrowOnFailure(Phone.Get(_device).Install(remoteFiles, reinstall, false));
        }

        public void RemoveRemotePackage(string remoteFilePath) => Phone.Get(_device).Delete(remoteFilePath);

        public void UninstallPackage(string packageName) => ThrowOnFailure(Phone.Get(_device).Uninstall(packageName));

        public Task UninstallPackageAsync(string packageName) => Task.Run(() => UninstallPackage(packageName));

        public Dictionary<string, string> GetPackageNames()
        {
            return Phone.Get(_device).Packages()
                .Where(package => !_thirdPartyOnly || !package.System)
                .ToDictionary(package => package.Name, package => package.Path);
        }

        public Task<IDictionary<string, IBackupableApkInfo>> BackupAsyncFor(IApkFile[] apkFiles, string adbPath, string folderPath, IBackupProgressReceiver receiver, CancellationToken cancellationToken)
        {
            return Task.Run(() => Restore(apkFiles, receiver, true, cancellationToken));
        }

        public Task<IDictionary<string, IBackupableApkInfo>> MIUIBackupAsyncFor(IApkFile[] apkFiles, string internalStorage, string folderPath, IBackupProgressReceiver receiver, CancellationToken cancellationToken)
        {
            return Task.Run(() => Restore(apkFiles, receiver, false, cancellationToken));
        }

        private static void ThrowOnFailure(string output)
        {
            if (!output.StartsWith("Success")) throw new AdbException(output);
        }

        private string InstallLocal(string packageFilePath, bool reinstall)
        {
            string remotePath = TempDirectory + Path.GetFileName(packageFilePath);
            using (var stream = File.OpenRead(packageFilePath))
            using (var sync = SyncGetter.GetSyncService(_device))
            {
                sync.Push(stream, remotePath, 644, DateTime.Now, null, CancellationToken.None);
            }

            try
            {
                return Phone.Get(_device).Install(new[] { remotePath }, reinstall, false);
            }
            finally
            {
                RemoveRemotePackage(remotePath);
            }
        }

        /// <summary>
        /// The phone restores a backup made of the APKs: with confirm it first asks its user
        /// (the stand-in's user agrees at once), then each APK is installed over what is there.
        /// </summary>
        private IDictionary<string, IBackupableApkInfo> Restore(IApkFile[] apkFiles, IBackupProgressReceiver receiver, bool confirm, CancellationToken cancellationToken)
        {
            var results = new Dictionary<string, IBackupableApkInfo>();
            var logs = new StringBuilder();

            if (Phone.Find(_device.Serial)?.State != DeviceState.Online) throw new BackupException(BackupExceptionType.DeviceNotAvailable, results);

            if (confirm)
            {
                receiver.BackupCommandStarted();
                _device.RaiseIsNeedToConfirmBackup();
                _device.RaiseBackupConfirmed();
                receiver.BackupStarted();
            }

            for (int i = 0; i < apkFiles.Length; i++)
            {
                IApkFile apk = apkFiles[i];
                receiver.Report(i * 100 / apkFiles.Length, apk.PackageName);

                if (cancellationToken.IsCancellationRequested)
                {
                    results[apk.PackageName] = new BackupableApkInfo(BackupableApkFileErrorType.Canceled, "canceled");
                    continue;
                }

                string output;
                try
                {
                    output = InstallLocal(apk.FullFilePath, true);
                }
                catch (NoDataException ex)
                {
                    throw new BackupException(BackupExceptionType.DeviceNotAvailable, results, ex);
                }
                catch (Exception ex) when (ex is AdbException || ex is IOException)
                {
                    output = ex.Message;
                }

                var errorType = output.StartsWith("Success") ? BackupableApkFileErrorType.NoErrors : BackupableApkFileErrorType.InstallFailed;
                results[apk.PackageName] = new BackupableApkInfo(errorType, output);
                logs.AppendLine($"{apk.PackageName} ({apk.AppLabel}): {output}");
            }

            receiver.Report(100, null);
            receiver.BackupIsEnded();
            receiver.Flush(logs.ToString());
            _device.RaiseCompleatBackup(logs.ToString());

            return results;
        }
    }
}
