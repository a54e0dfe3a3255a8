/*
 * Holds the current market of apps in two dictionaries, one keyed by server id and one by package
 * name, which SetNewMarket replaces together and ClearMarket empties. Queries filter those values
 * for downloading, missing icons, selection, corruption checks and device compatibility.
 * Refreshing from the cloud sets a new market and then applies the locally saved file sizes to the
 * new file objects. Reading the selected apps also clears their checked flags.
 */
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace App
{
    public partial class ApkManager : IApkManager
    {
        private readonly ISettingManager _settingManager;
        private readonly ILocalDriveManager _localDriveManager;
        private Dictionary<string, Apk> _apksInMarket;
        public Dictionary<string, Apk> ApksByPackageName;

        /// <summary>
        /// A file fits when at least one architecture matches, ignoring case, and its SDK version
        /// does not exceed the device maximum, so 30 against a maximum of 30 passes.
        /// </summary>
        private bool IsSetupAble(AndroidDevice device, ApkFileInfo apkFile)
            => device.SupportedArchitecture.Intersect(apkFile.Architectutres, StringComparer.OrdinalIgnoreCase).Any() && !(apkFile.SupportedSdkVersion > device.MaxSdkVersion);

        public ApkManager(ISettingManager settingManager, ILocalDriveManager localDriveManager)
        {
            _settingManager = settingManager;
            _localDriveManager = localDriveManager;

            // Starts with empty dictionaries so every query works before any market is loaded.
            ClearMarket();
        }

        public event EventHandler ApksChangedEvent;

        public IReadOnlyCollection<Apk> GetAllApks()
            => _apksInMarket.Values.ToList().AsReadOnly();

        public IReadOnlyCollection<Apk> GetAllSelectedApks()
        {
            // ToList runs before the flags are cleared, so the result keeps the checked apps; a
            // second call returns none.
            var checkedApks = _apksInMarket.Values.Where(a => a.IsChecked).ToList();
            ClearAllSelected();

            return checkedApks;
        }

        public void SetNewMarket(List<Apk> apksInMarket)
        {
            // A null list is ignored, which keeps the current market and raises no event.
            if (apksInMarket != null)
            {
                // A duplicate ServerId or PackageName makes ToDictionary throw, and then the event
                // is not raised.
                _apksInMarket = apksInMarket.ToDictionary(k => k.ServerId, v => v);
                ApksByPackageName = apksInMarket.ToDictionary(k => k.PackageName, v => v);

                ApksChangedEvent?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ClearMarket()
        {
            _apksInMarket = new Dictionary<string, Apk>();
            ApksByPackageName = new Dictionary<string, Apk>();
        }

        public List<Apk> GetApksForSynchronization()
            => _apksInMarket.Values.Where(a => a.IsNeedToDownload).ToList();

        public List<Apk> GetApksWithoutIcons()
            => _apksInMarket.Values.Where(a => !a.IconExist).ToList();

        public OperationStatus SaveApkFilesDownloadInfoLocal()
        {
            var apkFiles = _apksInMarket.Values.SelectMany(a => a.FileList).Select(a => a.ToFileHashInfo()).ToList();
            return _localDriveManager.SaveApkFilesDownloadInfo(apkFiles);
        }

        public List<Apk> GetApksBy(string[] apkIds)
            => apkIds.Select(apkId => DictionaryLookupExtensions.GetValueOrDefault(_apksInMarket, apkId)).Where(a => a != null).ToList();

        public List<Apk> GetApksByPackageName(string[] apkPackageNames)
            => apkPackageNames.Select(apkPackageName => DictionaryLookupExtensions.GetValueOrDefault(ApksByPackageName, apkPackageName)).Where(a => a != null).ToList();

        public void StartLookingForCorruptedApkFiles(Action<int> listener, CancellationToken cancellationToken)
        {
            var checkAbleApks = _apksInMarket.Values.ToArray();

            for (var i = 0; i < checkAbleApks.Length; i++)
            {
                // Cancellation is checked before each app, so the app being checked always
                // finishes first.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Integer progress is reported before each check, so four apps report 0, 25, 50
                // and 75, and 100 is never sent.
                listener(i * 100 / checkAbleApks.Length);
                checkAbleApks[i].CheckForCorruption(cancellationToken);
            }
        }

        public ApkFileInfo GetSupportedApkFile(AndroidDevice device, Apk apk)
        {
            // Takes the compatible file with the highest VersionCode, or null when none fits the
            // device.
            return apk.FileList.Where(a => IsSetupAble(device, a)).OrderByDescending(a => a.VersionCode).FirstOrDefault();
        }

        public IReadOnlyCollection<Apk> SetRequiredIn(IReadOnlyCollection<Apk> apks)
        {
            // Required apps are dropped from the input and every required market app is appended,
            // so each appears once, at the end.
            var apksWithDependencies = apks.Where(a => !a.Required).ToList();
            apksWithDependencies.AddRange(_apksInMarket.Values.Where(a => a.Required));

            return apksWithDependencies.AsReadOnly();
        }

        public IReadOnlyCollection<Apk> AddApksBySimOperatorTo(IReadOnlyCollection<Apk> apks, string[] operatorNames)
        {
            if (operatorNames.Length == 0)
            {
                // With no operator names, the caller's collection is returned as it is.
                return apks;
            }

            // ignore special chars
            for (var i = 0; i < operatorNames.Length; i++)
            {
                // Rewrites the caller's array in place, so "T-Mobile US" becomes "tmobileus"
                // before the exact match against SimOperator.
                operatorNames[i] = System.Text.RegularExpressions.Regex.Replace(operatorNames[i], "[^\\da-zA-Z]", string.Empty).ToLower();
            }

            // Matching apps that have files and are not already present come first, followed by
            // the original apps.
            return _apksInMarket.Values.Where(a => operatorNames.Contains(a.SimOperator)).Where(a => a.FileListExist).Where(a => !apks.Contains(a)).Concat(apks).ToList().AsReadOnly();
        }

        public IReadOnlyCollection<Apk> AddApksByOperatorCompanyIdTo(IReadOnlyCollection<Apk> apks)
        {
            // The operator ids are read from the current user's local settings through
            // ServiceLocator.
            return _apksInMarket.Values.Where(a => ServiceLocator.SettingManager.LocalSettings.CurrentUser.OperatorIds.Contains(a.CompanyOperatorId)).Where(a => a.FileListExist).Where(a => !apks.Contains(a)).Concat(apks).ToList().AsReadOnly();
        }

        public bool TryToFill(InstalledPackage installedPackage)
        {
            // A package the market does not know passes null to GetInfoFrom.
            return installedPackage.GetInfoFrom(DictionaryLookupExtensions.GetValueOrDefault(ApksByPackageName, installedPackage.PackageName));
        }

        public AppShortcut FindTinyApkInfoByPackageName(string packageName)
        {
            if (packageName == null)
            {
                return null;
            }
            return DictionaryLookupExtensions.GetValueOrDefault(ApksByPackageName, packageName)?.GetTinyInfo();
        }

        public void ClearAllSelected()
        {
            foreach (var apk in _apksInMarket.Values)
                apk.IsChecked = false;
        }

        // The sizes recorded when the files were downloaded, so a file cut short reads as corrupted.
        public void ConfigureApkFilesDownloadingInfoFromLocal()
        {
            // A duplicate saved Id makes ToDictionary throw, and files without saved info keep
            // their ServerSize.
            var downloadInfo = _localDriveManager.LoadApkFilesDownloadInfo().ToDictionary(info => info.Id, info => info.Size);
            foreach (var apkFile in _apksInMarket.Values.SelectMany(a => a.FileList).Where(a => downloadInfo.ContainsKey(a.ServerId)))
                apkFile.ServerSize = downloadInfo[apkFile.ServerId];
        }

        // The market from the server; when it can't be had, the market kept from the last time stays.
        public async Task GetPackagesFromWinApkLoadToLocalDrive(bool silenceMode)
        {
            try
            {
                SetNewMarket(await ServiceLocator.CloudStorageManager.GetMarketInfoAsync());
            }
            catch (Exception ex)
            {
                // In silence mode a failed fetch is swallowed without logging.
                if (!silenceMode)
                    ServiceLocator.LoggingManager.WriteLocal(new ExceptionDetails(ex, null, nameof(GetPackagesFromWinApkLoadToLocalDrive)), true);
            }

            // Runs whether or not the fetch succeeded, so sizes are applied to whichever market is
            // current.
            ConfigureApkFilesDownloadingInfoFromLocal();
        }

        public List<string> GetAllNeededFilePathes()
        {
            var downloadPathes = _apksInMarket.Values.SelectMany(a => a.FileList).Select(a => a.MyDownloadPath).ToList();

            // Icon paths come first, only for apps whose icon exists, followed by every file's
            // download path.
            return _apksInMarket.Values.Where(a => a.IconExist).Select(a => a.IconPath).Concat(downloadPathes).ToList();
        }
    }
}
