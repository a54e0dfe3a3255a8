/*
 * Declares the client for the remote service. It covers online checks, login, authorization and
 * logout, and downloads of market data, filters, icons, offers, media and client updates. It also
 * covers uploads of analytics, errors, screenshots, logs and player stats, plus password changes
 * and recovery. Connection and user status are exposed as flags, each with a change event.
 * ThrowIfOffline pairs with IsOnline for calls that need the network.
 */
using App;
using PackageAssistant.Api.Models;
using PackageAssistant.ViewModels.Controls;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface ICloudStorageManager
    {
      bool IsOnline { get; }
      void ThrowIfOffline();
      bool UserIsAuthenticated { get; }
      /// <summary>
      /// ConnectionStatusChanged carries FlagsChangedEventArgs, while the two user events use plain
      /// EventArgs, so handlers read UserIsAuthenticated or UserIsAuthorized to learn the new
      /// state.
      /// </summary>
      event EventHandler<FlagsChangedEventArgs> ConnectionStatusChanged;
      event EventHandler UserAuthenticatedStatusChanged;
      event EventHandler UserAuthorizedStatusChanged;

        Task CheckOnlineAsync();
        void CheckOnline();
        Task<bool> LogoutAsync();
        Task SyncPackagesCommand(List<Apk> apks, Action<int> listener, CancellationToken cancellationToken);
        Task<LoginResult> LoginAsync(LoginCredentialsApiModel loginCredentials);
        bool UserIsAuthorized { get; }
        Task<bool> AuthorizeCommandAsync(bool loadOnlyGlobalSettings);
        Task<bool> PrepareToUserAuthorizationAsync(bool silenceMode);
        Task HandleSuccessfulLoginAsync(TokenResponse tockenResponce);
        Task<List<Apk>> GetMarketInfoAsync();
        Task<List<GlobalApkFilter>> LoadFiltersAsync();

        void EnsureIconsExistsFor(List<Apk> apks, CancellationToken cancellationToken);
        void FindLastUploadedPackageFile(bool withFilters);
        /// <summary>
        /// Takes two delegates: listener returns a Task, so progress updates can be awaited, while
        /// callback receives a List&lt;Apk&gt;. The method itself also returns a List&lt;Apk&gt;.
        /// </summary>
        Task<List<Apk>> EnsureFilesExistsForApkAsync(List<Apk> apks, CancellationToken cancellationToken, Func<int, Task> listener, Action<List<Apk>> callback);
        Task<UserAttribute[]> SaveUsersAttributesAsync(UserAttribute[] userAttributes);
        Task<SalesPointAttribute[]> SaveSalesPointAttributesAsync(SalesPointAttribute[] salesPointAttributes);
        Task SendAnalyticsItemAsync(AnalyticsItemApiModel analyticsItem);
        Task SendTransferAnalyticsItemAsync(TransferAnalyticsItemApiModel transferAnalyticsItemApiModel);
        Task SendEventsItemAsync(EventItemApiModel eventItem);
        /// <summary>
        /// The result pairs a bool with a string in a Tuple, read as Item1 and Item2.
        /// </summary>
        Task<Tuple<bool, string>> ChangePasswordAsync(string newPassword);
        string EmailFromUserCredentials { get; }
        Task<MarketAppInfo> GetApkDescriptionAsync(string packageName, string localizationCode);
        void SetIsAuthorizedInOfflineMode();
        Task<string> SendErrorItemAsync(ErrorItemApiModel errorItem);

        void SendErrorScereenshot(string reportId, string screenshotPath);
        Task SendErrorScereenshotAsync(string reportId, string screenshotPath);
        Task<string> LoadIconsForAsync(IReadOnlyCollection<InstalledPackage> installedPackages);

        Task<string> LoadCompanyLogo(CancellationToken cancellationToken);

        Task LoadMarketingOfferIconsAsync(IReadOnlyCollection<MarketingOffer> marketingOffers, CancellationToken cancellationToken);
        Task<List<MarketingOffer>> GetMarketingOffersAsync();
        Task<OfferPrefsApiModel> GetMarketingOfferPrefsAsync();
        Task<ClientUpdateApiModel> GetClientUpdateInfoAsync();
        string DownloadClientInstaller(ClientUpdateApiModel clientUpdateInfo);
        Task<long> GetNumberOfConnectedPhonesPerCurrentMonthAsync();

        Task<bool> RecoverPasswordAsync(string email);
        Task<bool> GetIsNeedToChangePasswordAsync();
        Task<string> GetChatScriptAsync();
        Task<bool> SendLogsToTicketAsync(string ticketId);
        Task<List<MediaFileRecord>> GetAndDownloadPlayerMediaAsync();
        Task<bool> SendPlayerStatsAsync(PlayerStatsApiModel playerStatsApiModel);
        Task<bool> SendPlayerStatsBatchAsync(List<PlayerStatsApiModel> playerStats);
        void DisposeUserCredentials();
        /// <summary>
        /// Dispose is an ordinary member here because the interface does not extend IDisposable, so
        /// a using statement on this type will not compile and callers must call it directly.
        /// </summary>
        void Dispose();
    }
}
