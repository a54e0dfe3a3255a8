using System;
using System.IO;

namespace App
{
    /// <summary>
    /// Constants of the program: cache file names, device paths, time spans and the labels of the
    /// back office's company, user, sales point, app, APK and bundle attributes.
    /// </summary>
    public static class AppConfig
    {
        public const string AnalyticsItemsStoreFile = "analytics.dat";
        public const string TransferAnalyticsItemsStoreFile = "transferAnalytics.dat";
        public const string EventsStoreFile = "events.dat";
        public const string PlayerStatsStoreFile = "playerStats.dat";

        public static readonly string SystemTempPath = Path.GetTempPath();
        public const string TempSuffix = "_PA";
        public const string DeviceTempDirectory = "/data/local/tmp/";
        public const string DefaultApkIconPath = "/Resources/Images/default_apk_icon.png";
        public const string ApkExtension = ".apk";
        public const string ConfigPrefix = "config.";

        // Backup file names are "<device name><Separator><timestamp>.PaZip"; the password is made
        // from the two parts (CodeGenerator).
        public const int HashLength = 16;
        public const string Separator = "__";
        public const string BackupFileNameFormat = "{0}" + Separator + "{1}.PaZip";
        public const string TimestampFormat = "yyyy-MM-dd-HH-mm-ss";

        public const int ImeiScanMinutes = 5;
        public const int LongDelayMilliseconds = 1000;
        public const int MaxOfflineStoreRecords = 500;
        public const int HalfHourInMilliseconds = 30 * 60 * 1000;
        public const long OneHourInMilliseconds = 60 * 60 * 1000;

        public static readonly string[] XiaomiManufacturers = { "Xiaomi", "Redmi", "POCO" };

        public static class SettingKeys
        {
            public static class CompanyAttributeKeys
            {
                public const string minimalMemoryLabel = "minimalMemory";
                public const string offlineMaxTimeLabel = "offlineMaxTime";
                public const string hoursWithoutSynchronization = "hoursWithoutSynchronization";
                public const string enableLocalPackagesLabel = "enableLocalPackages";
                public const string connectToWifiLabel = "connectToWifi";
                public const string allowDataTransfer = "allowDataTransfer";
                public const string allowBackupAndRecovery = "allowBackupAndRecovery";
                public const string googleRegistration = "googleRegistration";
                public const string allowMarketingOffer = "allowMarketingOffer";
                public const string allowSupportChat = "allowSupportChat";
                public const string companyLogo = "companyLogo";
                public const string loans = "loans";
                public const string player = "player";
                public const string geoActivity = "geoActivity";
                public const string addImeiToMarketingOfferLink = "addImeiToMarketingOfferLink";
                public const string useBackups = "useBackups";
                public const string installAppsForOperators = "installAppsForOperators";
                public const string imeiIsRequired = "imeiIsRequired";
                public const string saveClientPhoneNumbers = "saveClientPhoneNumbers";
                public const string replaceAPK = "replaceAPK";
                public const string googleCloudClientId = "googleCloudClientId";
                public const string googleCloudClientSecret = "googleCloudClientSecret";
                public const string googleCloudAccessToken = "googleCloudAccessToken";
                public const string googleCloudRefreshToken = "googleCloudRefreshToken";
            }

            public static class UserAttributeKeys
            {
                public const string locale = "locale";
                public const string allowDevicesConnectToInternet = "allowDevicesConnectToInternet";
            }

            public static class SalesPointAttributeKeys
            {
                public const string typeOfNetworkWifi = "typeOfNetworkWifi";
                public const string nameOfNetworkWifi = "nameOfNetworkWifi";
                public const string passwordNetworkWifi = "passwordNetworkWifi";
                public const string shouldPhoneBeCounted = "shouldPhoneBeCounted";
                public const string minuteOfSilence = "minuteOfSilence";
            }

            public static class ApkAttributes
            {
                public const string VersionName = "versionName";
                public const string MinSdkVersionName = "minSdkVersion";
                public const string InstallReferrerReceiversName = "installReferrerReceivers";
            }

            public static class BundleAttributes
            {
                public const string FixedPackageName = "fixedPackage";
                public const string InRequiredListName = "inRequiredList";
            }

            public static class MobileAppAttributes
            {
                public const string RequiredForInstallName = "requiredForInstall";
                public const string RunAfterInstallName = "runAfterInstall";
                public const string PriorityName = "priority";
                public const string OperatorName = "operator";
            }
        }
    }
}
