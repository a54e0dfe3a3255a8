using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using App;
using PackageAssistant.Api.Models;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using Xunit;

namespace PackageAssistant.Tests
{
    [Collection("back office")]
    public class BackOfficeClientTests
    {
        private const string Email = "anna@retail.example";
        private const string Password = "Shop-2024!";
        private readonly BackOfficeFixture _server;

        public BackOfficeClientTests(BackOfficeFixture server) => _server = server;

        private static ICloudStorageManager Client => ServiceLocator.CloudStorageManager;

        private static async Task SignInAsync()
        {
            Assert.True((await Client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = Password })).IsSuccessful);
            Assert.True(await Client.AuthorizeCommandAsync(false));
        }

        [Fact]
        public async Task SignInChecksThePasswordAndTheUsersState()
        {
            Assert.False((await Client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = "wrong" })).IsSuccessful);
            Assert.False((await Client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = "boris@retail.example", Password = "Old-2023!" })).IsSuccessful);

            var result = await Client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = Password });

            Assert.True(result.IsSuccessful);
            Assert.Equal(Email, Client.EmailFromUserCredentials);
            Assert.True(await Client.GetIsNeedToChangePasswordAsync());
        }

        [Fact]
        public async Task AuthorizationFillsCompanyUserAndSalesPointSettings()
        {
            await SignInAsync();
            var settings = ServiceLocator.SettingManager;

            Assert.True(Client.UserIsAuthorized);
            Assert.Equal("101", settings.GlobalSettings.CompanyId);
            Assert.Equal("1001", settings.LocalSettings.CurrentUser.ServerId);
            Assert.Equal("9001", settings.LocalSettings.CurrentUser.SalesPointId);
            Assert.Equal(Data.Enums.WiFiType.Wpa, settings.LocalSettings.WiFiSettings.nTYPE);
        }

        [Fact]
        public async Task TheInternetForPhonesOptionIsSentToTheServerAndReadBackAtSignIn()
        {
            await SignInAsync();
            var settings = ServiceLocator.SettingManager;
            var option = _server.State.FindUser(Email)["attributes"].Single(a => (string)a["attribute"]["label"] == AppConfig.SettingKeys.UserAttributeKeys.allowDevicesConnectToInternet);

            settings.SetIsNeedConnectDeviceToInternet(true);
            await settings.UpdateGlobalSettingsAsync();
            Assert.Equal("true", (string)option["value"]);

            option["value"] = "false";
            await SignInAsync();
            Assert.False(settings.LocalSettings.IsNeedConnectDeviceToInternet);
        }

        [Fact]
        public async Task AnExpiredAccessTokenIsRefreshed()
        {
            var login = await HttpHelper.PostAsync<TokenResponse>(Endpoints.OAuthLogin, CancellationToken.None,
                new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = Password });
            login.ServerResponse.Issued = DateTime.Now.AddMinutes(-21);
            var credentials = await UserCredentialDataModel.GetInstanceAsync(login.ServerResponse);

            var accessToken = await credentials.GetAccessTokenAsync();

            Assert.False(string.IsNullOrEmpty(accessToken));
            Assert.NotEqual(login.ServerResponse.AccessToken, accessToken);
        }

        [Fact]
        public async Task AUserBlockedOnTheServerIsSignedOutInsteadOfEndingTheProgram()
        {
            var login = await HttpHelper.PostAsync<TokenResponse>(Endpoints.OAuthLogin, CancellationToken.None,
                new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = Password });
            login.ServerResponse.Issued = DateTime.Now.AddMinutes(-31);
            await Client.HandleSuccessfulLoginAsync(login.ServerResponse);
            var user = _server.State.FindUser(Email);
            user["status"] = "BLOCKED";
            try
            {
                Assert.False(await Client.PrepareToUserAuthorizationAsync(true));
            }
            finally
            {
                user["status"] = "ACTIVE";
            }

            Assert.False(Client.UserIsAuthenticated);
        }

        [Fact]
        public async Task PasswordRecoveryMailGoesToKnownUsersOnly()
        {
            Assert.True(await Client.RecoverPasswordAsync(Email));
            Assert.False(await Client.RecoverPasswordAsync("nobody@retail.example"));
            Assert.Contains(_server.State.Mails, mail => (string)mail["to"] == Email);

            var user = _server.State.FindUser("taras@retail.example");
            user["email"] = "taras+mall@retail.example";
            try
            {
                Assert.True(await Client.RecoverPasswordAsync("taras+mall@retail.example"));
            }
            finally
            {
                user["email"] = "taras@retail.example";
            }
        }

        [Fact]
        public async Task PasswordChangeTakesEffectOnTheNextSignIn()
        {
            await SignInAsync();
            Assert.True((await Client.ChangePasswordAsync("Changed-2025!")).Item1);
            Assert.False((await Client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = Password })).IsSuccessful);
            Assert.True((await Client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = Email, Password = "Changed-2025!" })).IsSuccessful);
            Assert.True((await Client.ChangePasswordAsync(Password)).Item1);
        }

        [Fact]
        public async Task MarketArrivesWithItsApkFilesAndBundles()
        {
            await SignInAsync();
            var token = (await ServiceLocator.LocalDriveManager.ReadTokenResponseAsync()).AccessToken;

            var market = await HttpHelper.GetAsync<ApiEnumerableResponse<System.Collections.Generic.List<MobileAppInfo>>>(Endpoints.RetailMarketByCompany("101"), null, token);
            var bundles = await HttpHelper.GetAsync<ApiEnumerableResponse<System.Collections.Generic.List<BundleApiModel>>>(Settings.CloudGetBundlesURL("101"), null, token);
            var app = market.ServerResponse.Data.First();
            var apkFile = app.mobileApp.apks.First().ToPAApkFile(app.mobileApp.packageName, 0, app.retailMarketItemId, app.mobileApp.appLabel, ServiceLocator.LocalDriveManager);

            Assert.True(market.ServerResponse.Successful);
            Assert.NotEmpty(bundles.ServerResponse.Data);
            Assert.StartsWith(app.mobileApp.packageName + "_0_", apkFile.FileName);
            Assert.NotEmpty(apkFile.Architectutres);
        }

        [Fact]
        public async Task UpdateInstallerDownloadsWithTheAnnouncedChecksum()
        {
            var update = await Client.GetClientUpdateInfoAsync();

            var installerPath = Client.DownloadClientInstaller(update);

            Assert.True(File.Exists(installerPath));
            Assert.Equal(update.Crc, FileChecksum.ComputeFileCrc32(installerPath));
        }

        [Fact]
        public async Task CompanyLogoIsDownloaded()
        {
            await SignInAsync();
            await Client.CheckOnlineAsync();

            await Client.LoadCompanyLogo(CancellationToken.None);

            Assert.True(new FileInfo(Settings.CompanyImageFilePath).Length > 0);
        }

        [Fact]
        public async Task ADownloadCancelledMidwayIsMadeWholeByTheNextOne()
        {
            await SignInAsync();
            await Client.CheckOnlineAsync();
            File.Delete(Settings.CompanyImageFilePath);

            using (var cancel = new CancellationTokenSource())
            // Cancelled once the server has answered, so the transfer has begun.
            using (var listener = new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.AllData,
                ActivityStopped = activity => { if (Convert.ToString(activity.GetTagItem("url.full")).EndsWith("/api/company/logo")) cancel.Cancel(); }
            })
            {
                ActivitySource.AddActivityListener(listener);
                await Client.LoadCompanyLogo(cancel.Token);
            }
            await Client.LoadCompanyLogo(CancellationToken.None);

            Assert.Equal(File.ReadAllBytes(Path.Combine(_server.State.FilesFolder, "logo.png")), File.ReadAllBytes(Settings.CompanyImageFilePath));
        }

        [Fact]
        public async Task ErrorsEventsAndSupportLogsReachTheServer()
        {
            await SignInAsync();

            Assert.True(ServiceLocator.AnalyticsManager.TrackPAServerError("TestError", "stack"));
            Assert.True(ServiceLocator.AnalyticsManager.SendEventItem(AnalyticsEventTypeApiModel.BACKUPDATA, "event"));
            Assert.True(await Client.SendLogsToTicketAsync("77"));

            Assert.Contains(_server.State.Errors, e => (string)e["body"]["errorType"] == "TestError");
            Assert.Contains(_server.State.Events, e => (string)e["body"]["eventDescription"] == "event");
            Assert.Contains(_server.State.Uploads, u => u.OwnerId == "77");
        }

        [Fact]
        public async Task PlayerMediaDownloadsAndStatsAreSent()
        {
            await SignInAsync();

            var media = await Client.GetAndDownloadPlayerMediaAsync();
            var sent = await Client.SendPlayerStatsBatchAsync(new System.Collections.Generic.List<PlayerStatsApiModel> { new PlayerStatsApiModel(101, 9001, 1001, media[0].Id, "1.0.0", "now", 5, false) });

            Assert.NotEmpty(media);
            Assert.All(media, m => Assert.True(File.Exists(m.Path)));
            Assert.True(sent);
            Assert.Contains(_server.State.PlayerStats, s => (long)s["body"]["mediaId"] == media[0].Id);
        }

        [Fact]
        public async Task AcceptedOffersAndTheirRewardsArePresentRightAfterSignIn()
        {
            await SignInAsync();
            var marketing = ServiceLocator.MarketingManager;

            await marketing.LetDictionariesAsync();

            Assert.Equal(new long[] { 4101 }, marketing.GetMarketingOffers().Select(offer => offer.Uid));
            Assert.Equal(new System.Collections.Generic.Dictionary<string, double> { ["eur"] = 0.5 }, marketing.GetAccessibleRewards());
        }

        [Fact]
        public async Task OffersLeftEmptyAreAnnouncedToo()
        {
            await SignInAsync();
            var marketing = ServiceLocator.MarketingManager;
            await marketing.LetDictionariesAsync();
            var changes = 0;
            EventHandler counter = (s, e) => changes++;
            marketing.OffersChangedEvent += counter;

            marketing.SetOffersAndRewardsFromList(new System.Collections.Generic.List<MarketingOffer>());
            marketing.OffersChangedEvent -= counter;

            Assert.Empty(marketing.GetMarketingOffers());
            Assert.Equal(1, changes);
        }

        [Fact]
        public async Task ConnectedPhonesAreCountedForTheSalesPoint()
        {
            await SignInAsync();
            var before = await Client.GetNumberOfConnectedPhonesPerCurrentMonthAsync();

            foreach (var serial in new[] { "phone-a", "phone-b", "phone-a" })
                await Client.SendAnalyticsItemAsync(new AnalyticsItemApiModel { companyId = 101, salesPointId = 9001, phoneSerial = serial, androidId = serial });

            Assert.Equal(before + 2, await Client.GetNumberOfConnectedPhonesPerCurrentMonthAsync());
        }

        [Fact]
        public async Task OperatorAppInstallIsAppendedToTheMonthsSpreadsheet()
        {
            await SignInAsync();
            var install = new GoogleOperatorAppInstallLogApiModel { dateTime = "01.06.2025 10:15 +03:00", salesPoint = "Central Store", phoneModel = "Pixel 7",
                mobOperator = "Example Operator", phoneNumber = "+380501234567", packageName = "com.example.operatorcare" };

            InstallLogExporter.ExportInstallLog(install);

            // ExportInstallLog starts the append without waiting for it.
            var rows = (Newtonsoft.Json.Linq.JArray)_server.State.Find("spreadsheets", "name", DateTime.Now.ToString("yyyy-MM"))["rows"];
            Assert.True(SpinWait.SpinUntil(() => { lock (_server.State.Sync) return rows.Count > 0; }, 10000));
            Assert.Equal(new[] { install.dateTime, install.salesPoint, install.phoneModel, install.mobOperator, install.phoneNumber, install.packageName },
                rows[0].Values<string>());
        }
    }
}
