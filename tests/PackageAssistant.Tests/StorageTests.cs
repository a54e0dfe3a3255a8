using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using App;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using Xunit;

namespace PackageAssistant.Tests
{
    [Collection("back office")]
    public class StorageTests
    {
        private static AttributeInfoApiModel Label(string label) => new AttributeInfoApiModel { label = label };

        [Fact]
        public void LocalAndGlobalSettingsSaveAndLoadBack()
        {
            var drive = ServiceLocator.LocalDriveManager;
            var local = new LocalSettingsData { CurrentLanguage = "Русский", CustomPackagesPath = "/packages", IsNeedConnectDeviceToInternet = true };
            local.WiFiSettings.nSSID = "shop";
            local.SalesPointAttributes["nameOfNetworkWifi"] = new SalesPointAttribute { value = "shop" };
            var global = new GlobalSettings { CompanyId = "101", AllowLoans = true, ReplaceAPK = ReplaceApk.Replase };
            global.GoogleCloudCredential.ClientSecrets.ClientId = "client";

            Assert.True(drive.SaveLocalSettings(local));
            Assert.True(drive.SaveGlobalSettings(global));
            var loadedLocal = drive.LoadLocalSettings();
            var loadedGlobal = drive.LoadGlobalSettings();

            Assert.Equal("Русский", loadedLocal.CurrentLanguage);
            Assert.Equal("/packages", loadedLocal.LocalPackagesFolder);
            Assert.Equal("shop", loadedLocal.WiFiSettings.nSSID);
            Assert.Equal("shop", loadedLocal.SalesPointAttributes["nameOfNetworkWifi"].value);
            Assert.Equal(ReplaceApk.Replase, loadedGlobal.ReplaceAPK);
            Assert.Equal("client", loadedGlobal.GoogleCloudCredential.ClientSecrets.ClientId);
            Assert.False(loadedGlobal.GoogleCloudCredential.IsExists());
        }

        [Fact]
        public async Task SignInTokenSavesAndReadsBack()
        {
            var drive = ServiceLocator.LocalDriveManager;
            Assert.True(drive.SaveTokenResponse(new TokenResponse { AccessToken = "a", RefreshToken = "r", UserEmail = "u@e" }));

            var token = await drive.ReadTokenResponseAsync();

            Assert.Equal("r", token.RefreshToken);
            Assert.Equal("u@e", token.UserEmail);
        }

        [Fact]
        public void ClientUpdateInfoKeepsTheNewest()
        {
            var drive = ServiceLocator.LocalDriveManager;
            drive.SaveClientUpdateInfo(new ClientUpdateApiModel { Version = "1.0.1" });
            drive.SaveClientUpdateInfo(new ClientUpdateApiModel { Version = "1.0.2" });

            Assert.Equal("1.0.2", drive.LoadClientUpdateInfo().Version);
        }

        [Fact]
        public void DownloadInfoKeepsOneRecordPerFile()
        {
            var drive = ServiceLocator.LocalDriveManager;
            drive.SaveApkFilesDownloadInfo(new List<IdentifiedFileFingerprint>());
            drive.SaveApkFileDownloadInfo(new IdentifiedFileFingerprint { Id = "a", Size = 1 });
            drive.SaveApkFileDownloadInfo(new IdentifiedFileFingerprint { Id = "b", Size = 3 });
            drive.SaveApkFileDownloadInfo(new IdentifiedFileFingerprint { Id = "a", Size = 2 });

            var info = drive.LoadApkFilesDownloadInfo();

            Assert.Equal(2, info.Count);
            Assert.Equal(2, info.Single(i => i.Id == "a").Size);
        }

        [Fact]
        public async Task LogoutRemovesTheSavedSignIn()
        {
            var client = ServiceLocator.CloudStorageManager;
            Assert.True((await client.LoginAsync(new LoginCredentialsApiModel { UsernameOrEmail = "anna@retail.example", Password = "Shop-2024!" })).IsSuccessful);
            Assert.NotNull(await ServiceLocator.LocalDriveManager.ReadTokenResponseAsync());

            Assert.True(await client.LogoutAsync());
            Assert.Null(await ServiceLocator.LocalDriveManager.ReadTokenResponseAsync());
            Assert.False(client.UserIsAuthenticated);
        }

        [Fact]
        public void LogsAreWrittenAndOutdatedOnesRemoved()
        {
            Directory.CreateDirectory(AppPaths.LogsFolder);
            var oldLog = Path.Combine(AppPaths.LogsFolder, "PackageAssistant_01.01.2020.log");
            File.WriteAllText(oldLog, "old");
            File.SetLastWriteTime(oldLog, DateTime.Now.AddDays(-30));

            var loggingManager = new LoggingManager();
            loggingManager.WriteLogLocal("written by the test");

            Assert.False(File.Exists(oldLog));
            Assert.Contains(loggingManager.GetAllLogsFilesPath(), f => File.ReadAllText(f).Contains("written by the test"));
        }

        [Fact]
        public async Task SettingsComeFromTheCompanyAndSalesPointAttributes()
        {
            var settings = new SettingsManager(ServiceLocator.LoggingManager, ServiceLocator.LocalDriveManager);
            settings.ConfigureGlobalSettings(new CompanyApiModel
            {
                id = "7",
                attributes = new[]
                {
                    new CompanyAttribute { value = "true", attributeInfo = Label(AppConfig.SettingKeys.CompanyAttributeKeys.loans) },
                    new CompanyAttribute { value = "NotReplase", attributeInfo = Label(AppConfig.SettingKeys.CompanyAttributeKeys.replaceAPK) },
                    new CompanyAttribute { value = "12", attributeInfo = Label(AppConfig.SettingKeys.CompanyAttributeKeys.minimalMemoryLabel) },
                }
            });
            await settings.ConfigureFromSalesPointInfoAsync(new SalesPointApiModel
            {
                id = "9",
                attributes = new[]
                {
                    new SalesPointAttribute { value = "Wpa", attributeInfo = Label(AppConfig.SettingKeys.SalesPointAttributeKeys.typeOfNetworkWifi) },
                    new SalesPointAttribute { value = "shop", attributeInfo = Label(AppConfig.SettingKeys.SalesPointAttributeKeys.nameOfNetworkWifi) },
                }
            });

            Assert.Equal("7", settings.GlobalSettings.CompanyId);
            Assert.True(settings.GlobalSettings.AllowLoans);
            Assert.Equal(ReplaceApk.NotReplase, settings.GlobalSettings.ReplaceAPK);
            Assert.Equal(12, settings.GlobalSettings.MinimalMemory);
            Assert.Equal(WiFiType.Wpa, settings.LocalSettings.WiFiSettings.nTYPE);
            Assert.Empty(settings.GetAllSalesPointAttributesForSave());

            Assert.True(settings.SetNewWifiSettings(new WiFiCredentials { nTYPE = WiFiType.Wpa, nSSID = "other", nPASS = "secret" }));
            Assert.False(settings.SetNewWifiSettings(new WiFiCredentials { nTYPE = WiFiType.Wpa, nSSID = "other", nPASS = "secret" }));
            Assert.Equal(new[] { "Wpa", "other" }, settings.GetAllSalesPointAttributesForSave().Select(a => a.value));
        }

        [Fact]
        public void LocalizationFileHoldsEveryTextInBothLanguages()
        {
            var lines = File.ReadAllLines(AppPaths.LocalizationCsvPath);
            var texts = lines.Skip(1).ToDictionary(line => line.Split(';')[0]);
            // Keys read through any of the program's names for the localization object, also across a line break.
            var code = string.Concat(Directory.EnumerateFiles(Path.Combine(AppContext.BaseDirectory, "../../../../../src"), "*", SearchOption.AllDirectories)
                .Where(f => (f.EndsWith(".cs") || f.EndsWith(".xaml")) && !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"))
                .Select(File.ReadAllText));
            const string localized = @"(?<!Plugin\.)\b(?:Localization|Dynamic|lp|Localized|Strings)\s*\.\s*";

            Assert.Equal("default:en-US;en-US;ru-RU", lines[0]);
            Assert.All(lines.Skip(1), line => Assert.True(line.Split(';').Length == 3 && line.Split(';').All(cell => cell.Length > 0), line));
            Assert.Empty(Regex.Matches(code, localized + @"([A-Z]\w*)").Select(m => m.Groups[1].Value).Where(key => !texts.ContainsKey(key)).Distinct());
            Assert.All(Regex.Matches(code, @"Format\(\s*" + localized + @"(\w+)"), m => Assert.True(texts[m.Groups[1].Value].Split(';').Skip(1).All(text => text.Contains("{0}")), m.Value));
        }
    }
}
