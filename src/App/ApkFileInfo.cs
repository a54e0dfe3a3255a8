using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using PackageAssistant.DI.Interfaces;
using SharpAdbClient;

namespace App
{
    /// <summary>
    /// One APK file of a market app: where it comes from on the server and where it lies on this computer.
    /// </summary>
    public class ApkFileInfo : IApkFile
    {
        private readonly ILocalDriveManager _localDriveManager;
        private readonly ILoggingManager _loggingManager;
        private bool _isCorrupted;

        public ApkFileInfo(string mobileAppId, string serverId, string retailMarketItemId, string fileName, long serverSize, string serverChecksum,
            string version, long versionCode, string[] architectures, int supportedSdkVersion, string packageName, string appLabel,
            string[] installReferrerReceivers, ILocalDriveManager localDriveManager, ILoggingManager loggingManager = null)
        {
            MobileAppId = mobileAppId;
            ServerId = serverId;
            RetailMarketItemId = retailMarketItemId;
            FileName = fileName;
            ServerSize = serverSize;
            ServerChecksum = serverChecksum;
            Version = version;
            VersionCode = versionCode;
            Architectutres = architectures;
            SupportedSdkVersion = supportedSdkVersion;
            PackageName = packageName;
            AppLabel = appLabel;
            InstallReferrerReceivers = installReferrerReceivers;
            _localDriveManager = localDriveManager;
            _loggingManager = loggingManager;
        }

        public event EventHandler ApkFileCorruptedChanged;

        public string MobileAppId { get; }

        public string ServerId { get; }

        public string RetailMarketItemId { get; }

        public string FileName { get; }

        public long ServerSize { get; set; }

        public string ServerChecksum { get; }

        public string Version { get; }

        public long VersionCode { get; }

        public string[] Architectutres { get; }

        public int SupportedSdkVersion { get; }

        public string PackageName { get; }

        public string AppLabel { get; }

        public string[] InstallReferrerReceivers { get; }

        public string LocalPath { get; set; } = AppPaths.PackagesFolder;

        public string MyDownloadPath => Path.Combine(LocalPath, FileName);

        public string FullFilePath => MyDownloadPath;

        public bool Exist => _localDriveManager.CheckFileExists(MyDownloadPath);

        // True while the file still has to be downloaded: it is missing or broken.
        public bool IsNeedToDownload => !Exist || IsCorrupted;

        public long FileSize => Exist ? new FileInfo(MyDownloadPath).Length : ServerSize;

        public bool IsCorrupted
        {
            get => _isCorrupted;
            private set
            {
                if (_isCorrupted == value)
                    return;

                _isCorrupted = value;
                ApkFileCorruptedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // An APK is a zip archive of the size it was downloaded with; any other file is corrupted.
        public void CheckForCorruption()
        {
            if (!Exist)
            {
                IsCorrupted = false;
                return;
            }

            try
            {
                using (var zipFile = new ZipFile(MyDownloadPath))
                {
                    IsCorrupted = (ServerSize > 0 && FileSize != ServerSize) || !zipFile.TestArchive(false);
                }
            }
            catch (Exception e)
            {
                _loggingManager?.WriteLocal(new ExceptionDetails(e, null, nameof(CheckForCorruption)), true);
                IsCorrupted = true;
            }
        }

        public IdentifiedFileFingerprint ToFileHashInfo() => new IdentifiedFileFingerprint
        {
            Id = ServerId,
            Size = FileSize,
            Md5Hash = ServerChecksum
        };
    }
}
