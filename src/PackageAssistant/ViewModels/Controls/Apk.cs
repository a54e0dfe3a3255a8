/*
 * Backs the display of one APK package. Its metadata is fixed by the constructor, and most display
 * values (architectures, minimum SDK, largest file size, download counts, existence and corruption
 * flags) are recomputed from FileList each time they are read. The constructor subscribes to each
 * file's corruption-changed event so that the UI refreshes FileListCorrupted and BorderVisible.
 * Download code reports progress through the IDownloadProgressReporter members, which update
 * DownloadPercentage and so DownloadInfoString. Descriptions are fetched on a background task
 * while the information window is open, and they are cleared when it closes.
 */
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.Api.Models;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using App;
using PackageAssistant.Data;
using PackageAssistant.Data.Enums;
using PackageAssistant.Properties;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Controls.Information;

namespace PackageAssistant.ViewModels.Controls
{
    public class Apk : BaseInformationBoxViewModel, IDownloadProgressReporter
    {
        private readonly ILocalDriveManager _localDriveManager;
        private readonly ILoggingManager _loggingManager;
        private readonly ICloudStorageManager _cloudStorageManager;
        /// <summary>
        /// Holds download state that is read and written only through GetCurrentDownloadStatus and
        /// SetCurrentDownloadStatus. Changing it raises no property notification.
        /// </summary>
        private ExtendedDownloadStatus _extendedDownloadStatus = ExtendedDownloadStatus.None;

        public Apk()
        {
            // The parameterless constructor always throws, so every instance must come through the
            // full constructor below.
            throw new ArgumentNullException("Can't create empty apk Constructor !!!");
        }
        public Apk(string name,
            string severId,
            string iconFileName,
            string version,
            string packageName,
            List<ApkFileInfo> fileList,
            long companyOperatorId,
            ILocalDriveManager localDriveManager,
            ILoggingManager loggingManager = null,
            bool required = false,
            bool needToRun = false,
            string simOperator = "",
            byte installPriority = byte.MaxValue)
        {
            ServerId = severId;
            Name = name;
            IconFileName = iconFileName;
            FileList = fileList;
            Version = version;
            PackageName = packageName;
            Required = required;
            NeedToRun = needToRun;
            InstallPriority = installPriority;
            CompanyOperatorId = companyOperatorId;
            // A null SIM operator becomes an empty string, so SimOperator is never null.
            SimOperator = simOperator ?? string.Empty;
            ShortDescription = string.Empty;
            Description = string.Empty;
            WasRunned = false;
            IconIsLoading = false;
            FilterIds = new List<string>();
            _localDriveManager = localDriveManager;
            _loggingManager = loggingManager;
            // This manager comes from the service locator rather than from the parameters, and
            // only StartGetApkAddInfoAsync uses it.
            _cloudStorageManager = ServiceLocator.CloudStorageManager;


            // FileList must not be null here. Only files in the list at construction are
            // subscribed, so a file added to the list later does not trigger these notifications.
            foreach (var apkFile in FileList)
                apkFile.ApkFileCorruptedChanged += HandleApkFileCorruptedChanged;

            CurrentApkFilter = null;

            ShowApkInfoCommand = new MvvmCommand(async executeParam => await ShowApkInfoAsync(executeParam));
        }

        /// <summary>
        /// A change in any single file's corruption can flip both FileListCorrupted and
        /// BorderVisible, so both names are raised.
        /// </summary>
        private void HandleApkFileCorruptedChanged(object sender, EventArgs args)
        {
            OnPropertyChanged("FileListCorrupted");
            OnPropertyChanged("BorderVisible");
        }

        public string ServerId { get; }

        public string Name { get; }

        public string IconFileName { get; }

        public string Version { get; }

        public string PackageName { get; }

        public byte InstallPriority { get; }

        public bool Required { get; }

        public bool NeedToRun { get; }

        public long CompanyOperatorId { get; }

        public string SimOperator { get; }

        public List<ApkFileInfo> FileList { get; }

        #region Public props

        public event EventHandler IsSyncronizingChanged;

        public bool IsSyncronizing
        {
            get => GetValue<bool>();
            set
            {
                // Returning on an equal value means IsSyncronizingChanged fires only on a real
                // change.
                if (value == IsSyncronizing)
                    return;

                SetValue(value);
                IsSyncronizingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        [DependsOnProperty("IsSyncronizing")]
        public bool BorderVisible => IsSyncronizing || !FileListExist || FileListCorrupted;

        public bool IconIsLoading
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        [DependsOnProperty("IsSyncronizing")]
        public string MaxFileSizeString => ByteSizeFormatter.FormatBytesWithUnit(MaxFileSize, 1);

        public string StringArchitectures => string.Join(", ", Architectures);

        public string StringSdkVersions
        {
            get
            {
                // An empty list yields 0 and so Unknown. With files at SDK 21 and 26 the result is
                // "21" followed by the localized and-above text, but any file reporting 0 makes
                // the minimum 0 and the result Unknown.
                var sdkVersion = FileList.Select(a => a.SupportedSdkVersion).DefaultIfEmpty(0).Min();
                return sdkVersion != 0 ? $"{sdkVersion} {Localization.AndAbove}" : Localization.Unknown;
            }
        }

        [DependsOnProperty("IconIsLoading")]
        public string IconPath => IconExist ? FullIconFilePath : AppConfig.DefaultApkIconPath;

        [DependsOnProperty("DownloadPercentage")]
        public string DownloadInfoString => $"{FilesThatDownloaded}/{FileList.Count} {DownloadPercentage}%";

        /// <summary>
        /// This is false while syncing, whatever the state of the files.
        /// </summary>
        public bool IsNeedToDownload => !IsSyncronizing && FileList.Any(apkFile => apkFile.IsNeedToDownload);

        /// <summary>
        /// An empty file list counts as existing, because All is true for no elements.
        /// </summary>
        public bool FileListExist => FileList.All(apkFile => apkFile.Exist);

        public bool FileListCorrupted => FileList.Any(a => a.IsCorrupted);

        public bool IconExist => _localDriveManager.CheckFileExists(FullIconFilePath);

        public string FullIconFilePath => System.IO.Path.Combine(AppPaths.IconsFolder, IconFileName);

        public List<ApkFileInfo> ApkFilesInfo => FileList;

        /// <summary>
        /// An empty list gives 0 through DefaultIfEmpty instead of throwing.
        /// </summary>
        public long MaxFileSize => FileList.Select(apkFile => apkFile.FileSize).DefaultIfEmpty().Max();

        public bool WasRunned { get; set; }

        /// <summary>
        /// Each *IsSupported flag below rebuilds this distinct list and matches exact ABI strings
        /// against it.
        /// </summary>
        public List<string> Architectures => FileList.SelectMany(apkFile => apkFile.Architectutres).Distinct().ToList();

        
        #endregion


        #region Filters

        public List<string> FilterIds { get; set; }

        public bool IsChecked
        {
            get => GetValue<bool>();
            set
            {
                if (value != IsChecked)
                    SetValue(value);
            }
        }

        public bool ArmeabiIsSupported => Architectures.Contains("armeabi");

        public bool Armeabiv7aIsSupported => Architectures.Contains("armeabi-v7a");

        public bool Arm64v8aIsSupported => Architectures.Contains("arm64-v8a");

        public bool X86IsSupported => Architectures.Contains("x86");

        public bool X86_64IsSupported => Architectures.Contains("x86_64");

        public bool MipsIsSupported => Architectures.Contains("mips");

        public bool Mips64IsSupported => Architectures.Contains("mips64");

        #endregion

        public BaseApkFilter CurrentApkFilter { get; set; }



        public string ShortDescription
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        public string Description
        {
            get => GetValue< string>();
            set => SetValue(value);
        }

        public ICommand ShowApkInfoCommand { get; }

        public int GetCountApkFilesForDownloading()
        {
            return FileList.Where(apkFile => apkFile.IsNeedToDownload).Count();
        }

        public List<ApkFileInfo> GetApkFilesForDownloading()
        {
            return FileList.Where(apkFile => apkFile.IsNeedToDownload).ToList();
        }

        public void CheckForCorruption(CancellationToken cancellationToken)
        {
            // The value is captured before the checks so that a notification is raised only if the
            // overall border state changed.
            bool borderVisible = BorderVisible;

            foreach (var apkFile in FileList)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                apkFile.CheckForCorruption();
            }

            if (borderVisible != BorderVisible)
                OnPropertyChanged("BorderVisible");
        }

        public AppShortcut GetTinyInfo()
        {
            return new AppShortcut(Name, IconPath);
        }

        public async Task ShowApkInfoAsync(object executeParam)
        {
            // The fetch is started without awaiting, so the window opens while the descriptions
            // load in the background.
            StartGetApkAddInfoAsync();
            await ServiceLocator.UIManager.ShowApkInformationWindow(this);
            // The descriptions are cleared once the window has closed, so the next opening starts
            // blank until the fetch completes.
            ShortDescription = string.Empty;
            Description = string.Empty;
        }

        public void StartGetApkAddInfoAsync()
        {

            // Runs on the thread pool and blocks that thread on Wait. For each text it prefers the
            // localized field, then the untranslated one, then the localized failure message.
            Task.Run(() =>
            {

                var apkDescriptionTask= _cloudStorageManager.GetApkDescriptionAsync(PackageName, CultureInfo.CurrentUICulture.Name);
                apkDescriptionTask.Wait();
                


                ShortDescription = apkDescriptionTask.Result?.LocalizationInfoDto?.DescriptionShort ??
                               apkDescriptionTask.Result?.DescriptionShort ?? Localization.FailedToLoadApplicationShortDescription;
                Description = apkDescriptionTask.Result?.LocalizationInfoDto?.Description ??
                               apkDescriptionTask.Result?.Description ?? Localization.FailedToLoadApplicationDescription;
            });
        }

        #region Download fields and Methods

        public byte DownloadPercentage
        {
            get => GetValue<byte>();
            private set => SetValue(value);
        }

        /// <summary>
        /// Counts files that no longer need downloading, which is the numerator of
        /// DownloadInfoString.
        /// </summary>
        public int FilesThatDownloaded => FileList.Where(apkFile => !apkFile.IsNeedToDownload).Count();

        public ExtendedDownloadStatus GetCurrentDownloadStatus() => _extendedDownloadStatus;

        public void SetCurrentDownloadStatus(ExtendedDownloadStatus downloadStatus) => _extendedDownloadStatus = downloadStatus;

        public void AddOnePercent()
        {
            // Progress is capped at 100.
            if (DownloadPercentage < 100)
                DownloadPercentage++;
        }

        public void SetPercentageProgress(double percentageProgress)
        {
            // Values outside 0 to 100 are ignored. Convert.ToByte rounds to the nearest value,
            // with midpoints going to even: 42.6 becomes 43 and 42.5 becomes 42.
            if (percentageProgress >= 0 && percentageProgress <= 100)
                DownloadPercentage = Convert.ToByte(percentageProgress);
        }

        public void CompleteDownloadFile()
        {
            // Resetting to 0 lets the next file's progress start from zero.
            DownloadPercentage = 0;
        }

        #endregion
    }
}
