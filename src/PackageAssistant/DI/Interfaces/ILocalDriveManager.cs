/*
 * Declares the local storage operations the app uses. These are paired Save/Load calls for
 * settings, tokens, update info, APK lists, filters, offers and media records; append, load and
 * rewrite or delete calls for the analytics, transfer, event and player-stat caches; and folder,
 * temp-folder and cleanup helpers, several reporting percent progress through a listener. In
 * LocalDriveManager each Save/Load pair shares one Base64 BSON format, so a file must be read with
 * the Load matching its Save.
 */
namespace PackageAssistant.DI.Interfaces
{
    using App;

    using PackageAssistant.Api.Models;

    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    using ViewModels.Controls;

    public interface ILocalDriveManager
    {
        /// <summary>
        /// Returns Apk objects built from the MobileAppInfo list that SaveApksInfo stored, not the
        /// type that was saved.
        /// </summary>
        List<Apk> LoadApksInfo();

        OperationStatus SaveApksInfo(List<MobileAppInfo> dataList);

        OperationStatus SaveClientUpdateInfo(ClientUpdateApiModel clientUpdateApiModel);

        ClientUpdateApiModel LoadClientUpdateInfo();

        /// <summary>
        /// Reads what SaveApkFilters wrote; LoadLocalApkFilters pairs with SaveLocalApkFilters
        /// instead.
        /// </summary>
        List<GlobalApkFilter> LoadGlobalApkFilters();

        List<PackageGroup> LoadLocalApkFilters();

        OperationStatus SaveApkFilters(List<BundleApiModel> dataList);

        OperationStatus SaveLocalApkFilters(List<PackageGroup> dataList);

        GlobalSettings LoadGlobalSettings();

        LocalSettingsData LoadLocalSettings();

        bool SaveGlobalSettings(GlobalSettings globalSettings);

        bool SaveLocalSettings(LocalSettingsData localSettings);

        /// <summary>
        /// Each call creates and returns a new randomly named folder, which ClearAllTempFolders
        /// later removes.
        /// </summary>
        string GetWorkTempFolder(PackageAssistant.Data.Enums.TempFolderType tempFolderType = PackageAssistant.Data.Enums.TempFolderType.RootTemp);

        bool ClearAllTempFolders();

        List<AnalyticsItemApiModel> LoadAnalyticItemsCache();

        void AddToAnalyticsItemsCache(AnalyticsItemApiModel currentAnalyticsItem);

        /// <summary>
        /// Replaces the whole cache; an empty list leaves no file.
        /// </summary>
        void SaveAnalyticItemsCache(List<AnalyticsItemApiModel> analyticsItemsStore);

        List<TransferAnalyticsItemApiModel> LoadTransferAnalyticItemsCache();

        void AddToTransferAnalyticsItemsCache(TransferAnalyticsItemApiModel currentAnalyticsItem);

        void SaveTransferAnalyticItemsCache(List<TransferAnalyticsItemApiModel> analyticsItemsStore);

        List<EventItemApiModel> LoadEventsCache();

        void AddToEventsCache(EventItemApiModel currentEvent);

        void SaveEventsCache(List<EventItemApiModel> eventsStore);

        bool ClearFolder(string folder, bool recursive = true);

        /// <summary>
        /// Flattens fromPath's tree into toPath; errors go to statusInfo rather than to the caller.
        /// </summary>
        Task MoveAllFilesAsync(string fromPath, string toPath, CancellationToken cancellationToken, RetryCounter statusInfo = null);

        /// <summary>
        /// Creates require directories with all parents if not exists or we have no access to source.
        /// </summary>
        /// <param name="path">Path to required directory</param>
        /// <returns>true if exists, else false.</returns>
        bool EnsureFolderExists(string path);

        bool CheckFileExists(string path);

        bool CheckFileExists(string path, long expectedFileSize, bool deleteIfNot = false);

        bool SaveTokenResponse(TokenResponse tokenResponse);

        Task<TokenResponse> ReadTokenResponseAsync();

        bool TestAccessTo(string path);

        /// <summary>
        /// excludedPathes must be full paths in the form Directory.GetFiles returns; matching is
        /// exact.
        /// </summary>
        void ClearAllFilesInFolderExcept(string folder, List<string> excludedPathes, Action<int> listener, CancellationToken cancellationToken);

        void SavePlayerStats(PlayerStatsApiModel playerStats);

        List<PlayerStatsApiModel> LoadPlayerStats();

        void DeletePlayerStats();

        OperationStatus SaveApkFilesDownloadInfo(List<IdentifiedFileFingerprint> apkFilesDownloadInfo);

        List<IdentifiedFileFingerprint> LoadApkFilesDownloadInfo();

        /// <summary>
        /// Replaces any stored record with the same Id and appends this one.
        /// </summary>
        OperationStatus SaveApkFileDownloadInfo(IdentifiedFileFingerprint downloadingInfo);

        OperationStatus SaveMarketingOffers(List<MarketingOffer> marketingOffers);

        List<MarketingOffer> LoadMarketingOffers();

        OperationStatus SaveMarketingOfferPrefs(OfferPrefsApiModel marketingOfferPrefs);

        OfferPrefsApiModel LoadMarketingOfferPrefs();

        OperationStatus SavePlayerMediaInfo(List<MediaFileRecord> playerMedia);

        List<MediaFileRecord> LoadPlayerMediaInfo();

        Task<string> ClearCompanyLogoFolderAsync(Func<int, Task> listener, CancellationToken cancellationToken);

        Task ClearPackagesFolderAsync(Func<int, Task> listener);

        Task TryToFindUnpackedApksAsync(Func<int, Task> listener, CancellationToken cancellationToken);

        Task<List<Apk>> GetApksFromLocalFolderAsync(string folder, bool searchSubfolders, bool skipCorrupted, CancellationToken cancellationToken, Action<int> listener);

        Task ClearOfferIconsFolderAsync(IEnumerable<string> keptIconPaths, Func<int, Task> listener, CancellationToken cancellationToken);

    }
}
