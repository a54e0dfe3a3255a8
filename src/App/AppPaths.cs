using System;
using System.IO;

namespace App
{
    /// <summary>
    /// Where the program keeps its data (under the user's local application data) and where the
    /// files shipped with it lie (beside the executable).
    /// </summary>
    public static class AppPaths
    {
        private const string DefaultCulture = "en-US";

        public static readonly string RootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PackageAssistant");
        public static readonly string AuthFolder = Path.Combine(RootFolder, "Auth");
        public static readonly string SettingsFolder = Path.Combine(RootFolder, "Settings");
        public static readonly string DataFolder = Path.Combine(RootFolder, "Data");
        public static readonly string LogsFolder = Path.Combine(RootFolder, "Logs");
        public static readonly string TempFolder = Path.Combine(RootFolder, "Temp");
        public static readonly string BasketFolder = Path.Combine(RootFolder, "Basket");
        public static readonly string UpdateFolder = Path.Combine(RootFolder, "Update");
        public static readonly string IconsFolder = Path.Combine(RootFolder, "Icons");
        public static readonly string PackagesFolder = Path.Combine(RootFolder, "Packages");
        public static readonly string PlayerFolder = Path.Combine(RootFolder, "Player");
        public static readonly string OfferIconsFolder = Path.Combine(IconsFolder, "Offers");
        public static readonly string WebViewUserDataFolder = Path.Combine(RootFolder, "WebView");

        public const string AuthFileName = "token.dat";
        public const string LocalSettingsFile = "localSettings.json";
        public const string GlobalSettingsFile = "globalSettings.json";
        public const string ApksLocalStoreFile = "apks.json";
        public const string ApkFiltersStoreFile = "apkFilters.json";
        public const string LocalApkFiltersStoreFile = "localApkFilters.json";
        public const string ApkFilesDownloadInfoStoreFile = "apkFilesDownloadInfo.dat";
        public const string MarketingOffersStoreFile = "marketingOffers.dat";
        public const string MarketingOfferPrefsStoreFile = "marketingOfferPrefs.dat";
        public const string PlayerMediaStoreFile = "playerMedia.dat";
        public const string LogFileName = "PackageAssistant_.log";
        public const string LogFilePattern = "PackageAssistant_*.log";

        public static readonly string UpdateInfoPath = Path.Combine(UpdateFolder, "update.dat");
        public static readonly string InstallerExePath = Path.Combine(UpdateFolder, "PackageAssistantSetup.exe");
        public static readonly string InstallerTempExePath = Path.Combine(UpdateFolder, "PackageAssistantSetup.tmp");

        private static readonly string ProgramFolder = AppContext.BaseDirectory;
        public static readonly string LocalizationCsvPath = Path.Combine(ProgramFolder, "Resources", "Localization.csv");
        public static readonly string AdbPath = Path.Combine(ProgramFolder, "adb", "adb.exe");

        public static string GetUsbDebuggingImagePath(string culture) => GetHelpImagePath(culture, "usb_debugging.png");

        public static string GetPackageVerificationImagePath(string culture) => GetHelpImagePath(culture, "package_verification.png");

        public static string GetMiuiOptimizationImagePath(string culture) => GetHelpImagePath(culture, "miui_optimization.png");

        public static string GetRequestPermissionsImagePath(string culture) => GetHelpImagePath(culture, "request_permissions.png");

        public static string GetCheckSmsImagePath(string culture) => GetHelpImagePath(culture, "check_sms.png");

        // The help images are shipped per language; a language without its own uses the default one.
        private static string GetHelpImagePath(string culture, string fileName)
        {
            string path = Path.Combine(ProgramFolder, "Resources", "Images", culture, fileName);
            return File.Exists(path) ? path : Path.Combine(ProgramFolder, "Resources", "Images", DefaultCulture, fileName);
        }
    }
}
