/*
 * Declares settings access: local and global settings objects, and configuration from company,
 * user and sales point API models. It also covers language, Wi-Fi and package path changes, local
 * saving, and seven change events for individual toggles.
 */
using App;
using PackageAssistant.Api.Models;
using System;

namespace PackageAssistant.DI.Interfaces
{
    public interface ISettingManager
    {
        event EventHandler EnableLocalPackagesChanged;
        event EventHandler AllowDevicesToConnectToWiFiChanged;
        event EventHandler AllowLoansChanged;
        event EventHandler AllowPlayerChanged;
        event EventHandler AllowGeoActivityChanged;
        event EventHandler SaveClientPhoneNumbersChanged;
        event EventHandler MinuteOfSilenceTimeChanged;
        LocalSettingsData LocalSettings { get; }
        GlobalSettings GlobalSettings { get; }
        void ConfigureGlobalSettings(CompanyApiModel companyApiModel);
        System.Threading.Tasks.Task ConfigureUserAsync(UserApiModel userApiModel);
        FileMoveResult PathResultInfo { get; }
        System.Threading.Tasks.Task<bool> ConfigureFromSalesPointInfoAsync(SalesPointApiModel salesPointApiModel);
        /// <summary>
        /// Saving returns a Tuple of two bools, read as Item1 and Item2.
        /// </summary>
        Tuple<bool, bool> SaveSettingsLocal();
        Version CurrentVersion { get; }
        UserAttribute[] GetAllUserAttributesForSave();
        void ConfigureNewLanguage(string language);
        void SetIsNeedConnectDeviceToInternet(bool isNeedConnectDeviceToInternet);
        /// <summary>
        /// saveInLocalSettings defaults to false; the result is a FileMoveResult, the same type as
        /// PathResultInfo.
        /// </summary>
        FileMoveResult ConfigureCustomPackagePath(string customPackagPath, bool saveInLocalSettings = false);
        SalesPointAttribute[] GetAllSalesPointAttributesForSave();
        bool SetNewWifiSettings(WiFiCredentials wiFiSettings);
        System.Threading.Tasks.Task UpdateGlobalSettingsAsync();
    }
}
