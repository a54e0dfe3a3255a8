/*
 * Declares the store of Apk entries. It covers replacing or clearing the market list, signalling
 * changes through ApksChangedEvent, and selection. It also covers lookups by ids or package names,
 * loading and saving download info locally, and choosing an APK file that suits a given device.
 */
using App;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using System;
using System.Collections.Generic;
using System.Threading;

namespace PackageAssistant.DI.Interfaces
{
    public interface IApkManager
    {
        event EventHandler ApksChangedEvent;
        IReadOnlyCollection<Apk> GetAllApks();
        IReadOnlyCollection<Apk> GetAllSelectedApks();
        void SetNewMarket(List<Apk> apksInMarket);
        void ClearMarket();
        List<Apk> GetApksForSynchronization();
        List<Apk> GetApksWithoutIcons();
        void ConfigureApkFilesDownloadingInfoFromLocal();
        OperationStatus SaveApkFilesDownloadInfoLocal();
        List<Apk> GetApksBy(string[] apkIds);
        List<Apk> GetApksByPackageName(string[] apkPackageNames);

        /// <summary>
        /// Returns void, so progress arrives only through the int listener, and stopping comes only
        /// through the token.
        /// </summary>
        void StartLookingForCorruptedApkFiles(Action<int> listener, CancellationToken cancellationToken);
        ApkFileInfo GetSupportedApkFile(AndroidDevice device, Apk apk);
        void ClearAllSelected();
        /// <summary>
        /// Input and result are IReadOnlyCollection, which has no add method, so callers must use
        /// the returned collection. The two AddApks methods below have the same shape.
        /// </summary>
        IReadOnlyCollection<Apk> SetRequiredIn(IReadOnlyCollection<Apk> apks);
        IReadOnlyCollection<Apk> AddApksBySimOperatorTo(IReadOnlyCollection<Apk> apks, string[] operatorNames);
        IReadOnlyCollection<Apk> AddApksByOperatorCompanyIdTo(IReadOnlyCollection<Apk> apks);
        bool TryToFill(InstalledPackage installedPackage);
        AppShortcut FindTinyApkInfoByPackageName(string packageName);
        List<string> GetAllNeededFilePathes();
        System.Threading.Tasks.Task GetPackagesFromWinApkLoadToLocalDrive(bool silenceMode);
    }
}
