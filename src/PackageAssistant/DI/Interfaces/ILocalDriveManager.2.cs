using App;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.ViewModels.Controls;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface ILocalDriveManager
    {
        bool EnsureFolderExists(string path);
        bool CheckFileExists(string path);
        bool CheckFileExists(string path, long size, bool deleteIfLengthIsZero = false);
        bool ClearFolder(string folder, bool recursive = true);
        Task MoveAllFilesAsync(string fromPath, string toPath, CancellationToken cancellationToken, RetryCounter statusInfo = null);
        bool SaveTokenResponse(TokenResponse tokenResponse);
        Task<TokenResponse> ReadTokenResponseAsync();
        LocalSettingsData LoadLocalSettings();
        GlobalSettings2 LoadGlobalSettings();
        bool SaveLocalSettings(LocalSettingsData localSettings);
        bool SaveGlobalSettings(GlobalSettings2 globalSettings);
        OperationStatus2 SaveApksInfo(List<MobileAppInfo> mobilesAppInfo);
        List<Apk> LoadApksInfo();
        OperationStatus2 SaveApkFilters(List<BundleApiModel> apkFilters);
        OperationStatus2 SaveLocalApkFilters(List<PackageGroup> baseApkFilters);
        List<PackageGroup> LoadLocalApkFilters();
        List<GlobalApkFilter> LoadGlobalApkFilters();
        OperationStatus2 SaveApkFilesDownloadInfo(List<IdentifiedFileFingerprint> apkFilesDownloadInfo);
        List<IdentifiedFileFingerprint> LoadApkFilesDownloadInfo();
        OperationStatus2 SaveApkFileDownloadInfo(IdentifiedFileFingerprint downloadingInfo);
        OperationStatus2 SaveMarketingOffers(List<MarketingOfferViewModel2> marketingOffers);
        List<MarketingOfferViewModel2> LoadMarketingOffers();
        OperationStatus2 SaveMarketingOfferPrefs(OfferPrefsApiModel marketingOfferPrefs);
        OfferPrefsApiModel LoadMarketingOfferPrefs();
        OperationStatus2 SaveClientUpdateInfo(ClientUpdateApiModel clientUpdateApiModel);
        ClientUpdateApiModel LoadClientUpdateInfo();
        string GetWorkTempFolder(TempFolderType tempFolderType = TempFolderType.RootTemp);
        bool ClearAllTempFolders();
        List<AnalyticsItemApiModel> LoadAnalyticItemsCache();
        void AddToAnalyticsItemsCache(AnalyticsItemApiModel currentAnalyticsItem);
        void SaveAnalyticItemsCache(List<AnalyticsItemApiModel> analyticsItemsStore);
        List<TransferAnalyticsItemApiModel> LoadTransferAnalyticItemsCache();
        void AddToTransferAnalyticsItemsCache(TransferAnalyticsItemApiModel currentAnalyticsItem);
        void SaveTransferAnalyticItemsCache(List<TransferAnalyticsItemApiModel> analyticsItemsStore);
        List<EventItemApiModel> LoadEventsCache();
        void AddToEventsCache(EventItemApiModel currentEvent);
        void SaveEventsCache(List<EventItemApiModel> eventsStore);
        bool TestAccessTo(string path);
        void ClearAllFilesInFolderExcept(string folder, List<string> excludedPathes, System.Action<int> listener, CancellationToken cancellationToken);
        OperationStatus2 SavePlayerMediaInfo(List<MediaFileRecord> playerMedia);
        List<MediaFileRecord> LoadPlayerMediaInfo();
        void SavePlayerStats(PlayerStatsApiModel playerStats);
        List<PlayerStatsApiModel> LoadPlayerStats();
        void DeletePlayerStats();
    }
}
