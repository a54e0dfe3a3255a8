/*
 * Keeps the app's two settings objects, the per-user local settings and the company-wide global
 * settings. It fills them from server models for the company, the user and the sales point, and
 * takes changes made in the UI. Both objects are loaded from the local drive in the constructor
 * and written back by SaveSettingsLocal. User and sales point attributes edited here are sent to
 * the server by UpdateGlobalSettingsAsync. Change events tell listeners when selected flags move,
 * and SetAppCulture switches the running app's language. ConfigureUserAsync builds the current
 * user account, which ConfigureFromSalesPointInfoAsync then fills in, so that order is needed.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI.Interfaces;
using Plugin.Localization;
using Plugin.Localization.Abstractions;

namespace App
{
    public class SettingsManager : ISettingManager
    {
        #region Events

        /// <summary>
        /// These events carry no data; handlers read the new value from GlobalSettings or
        /// LocalSettings after they are raised. Most are raised only when a value differs from the
        /// stored one, but AllowDevicesToConnectToWiFiChanged is raised in more places.
        /// </summary>
        public event EventHandler EnableLocalPackagesChanged;
        public event EventHandler AllowDevicesToConnectToWiFiChanged;
        public event EventHandler AllowLoansChanged;
        public event EventHandler AllowPlayerChanged;
        public event EventHandler AllowGeoActivityChanged;
        public event EventHandler SaveClientPhoneNumbersChanged;
        public event EventHandler MinuteOfSilenceTimeChanged;

        #endregion

        private readonly ILoggingManager loggingManager;
        private readonly ILocalDriveManager driveManager;
        /// <summary>
        /// Holds the last result of ConfigureCustomPackagePath until TakePendingSettings or
        /// PathResultInfo reads it; it is null when nothing is waiting.
        /// </summary>
        private FileMoveResult pendingSettings;

        /// <summary>
        /// Both settings objects are created once in the constructor and never replaced, so
        /// handlers may keep a reference to them; their contents change in place.
        /// </summary>
        public LocalSettingsData LocalSettings { get; }
        public GlobalSettings GlobalSettings { get; }

        private WiFiCredentials WiFiSettings => LocalSettings.WiFiSettings;

        /// <summary>
        /// True when at least one stored user attribute has IsChanged set, meaning it was edited
        /// here and not yet sent to the server.
        /// </summary>
        private bool IsNeedSaveUserSettingsToServer => LocalSettings.UserAttributes
            .Where(p => p.Value.IsChanged)
            .Any();


        /// <summary>
        /// True when at least one stored sales point attribute has IsChanged set; this is the sales
        /// point counterpart of the user check above.
        /// </summary>
        private bool IsNeedSaveSalesPointSettingsToServer => LocalSettings.SalesPointAttributes
            .Where(p => p.Value.IsChanged)
            .Any();


        public SettingsManager(ILoggingManager loggingManager,
            ILocalDriveManager driveManager)
        {
            this.loggingManager = loggingManager;
            this.driveManager = driveManager;
            // Both loads run in the constructor, so every other member can assume LocalSettings
            // and GlobalSettings are non-null.
            LocalSettings = this.driveManager.LoadLocalSettings();
            GlobalSettings = this.driveManager.LoadGlobalSettings();
            pendingSettings = null;
        }

        public Version AssemblyVersion
        {
            get
            {
                // Reads the version of the assembly that contains this class, not of whoever calls
                // it.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public Version CurrentVersion => AssemblyVersion;

        /// <summary>
        /// Reading this property consumes the pending result the same way TakePendingSettings does,
        /// so a second read returns null.
        /// </summary>
        public FileMoveResult PathResultInfo => TakePendingSettings;

        /// <summary>
        /// Turns the stored text of the WiFi type attribute into the enum. The match is exact and
        /// case-sensitive. Anything unknown, including null (which the switch sends to default),
        /// becomes Open; for example "wpa" in lower case gives Open, not Wpa.
        /// </summary>
        private WiFiType ParseWiFiType(string wifiType)
        {
            switch (wifiType)
            {
                case "Wpe":
                    return WiFiType.Wpe;
                case "Wpa":
                    return WiFiType.Wpa;
                case "Open":
                    return WiFiType.Open;
                default:
                    return WiFiType.Open;
            }
        }

        /// <summary>
        /// Copies company attributes from the server into GlobalSettings. Each attribute is matched
        /// by its exact label and handled by the first branch that fits, and `continue` skips the
        /// rest. Labels that match no branch are ignored. Values are taken in the order they
        /// arrive, so if a label appears twice, the later value wins.
        /// </summary>
        public void ConfigureGlobalSettings(CompanyApiModel companyApiModel)
        {

            loggingManager.WriteLogLocal("Start Set Global Settings");

            // The company id is set before the null check on attributes, so it is updated even
            // when the model carries no attributes.
            GlobalSettings.CompanyId = companyApiModel.id;

            if (companyApiModel.attributes is null)
                return;

            foreach (var configure in companyApiModel.attributes)
            {
                if (configure.attributeInfo is null)
                    continue;

                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.minimalMemoryLabel))
                {
                    // If the value is not an integer, TryParse fails and the previous
                    // MinimalMemory stays. For example "512" sets 512, while "512MB" leaves the
                    // old value.
                    var isMinimalMemoryOfPackageAssistantOnDevice = int.TryParse(configure.value, out int minimalMemory);
                    if (isMinimalMemoryOfPackageAssistantOnDevice)
                        GlobalSettings.MinimalMemory = minimalMemory;
                    continue;
                }

                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.offlineMaxTimeLabel))
                {
                    var isMaxDaysWithoutSynchronization = int.TryParse(configure.value, out int maxDaysWithoutSynchronization);
                    if (isMaxDaysWithoutSynchronization)
                        GlobalSettings.OfflineMaxTime = maxDaysWithoutSynchronization;
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.hoursWithoutSynchronization))
                {
                    var isMaxHoursWithoutSynchronization = int.TryParse(configure.value, out int maxHoursWithoutSynchronization);
                    if (isMaxHoursWithoutSynchronization)
                        GlobalSettings.HoursWithoutSynchronization = maxHoursWithoutSynchronization;
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.enableLocalPackagesLabel))
                {
                    // Boolean flags are true only for the exact text "true"; "True" or "1" give
                    // false. Here the event is raised only when the stored value actually flips,
                    // and it is raised inside the loop, so a handler may see attributes later in
                    // the list not yet applied.
                    var enableLocalPackagesValue = configure.value.Equals("true");
                    var isChanged = GlobalSettings.AllowLocalPackages != enableLocalPackagesValue;
                    if (isChanged)
                    {
                        GlobalSettings.AllowLocalPackages = enableLocalPackagesValue;
                        EnableLocalPackagesChanged?.Invoke(this, EventArgs.Empty);
                    }
                    continue;
                }

                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.connectToWifiLabel))
                {
                    var connectToWifi = configure.value.Equals("true");
                    var isChanged = GlobalSettings.AllowDevicesToConnectToWiFi != connectToWifi;
                    if (isChanged)
                    {
                        GlobalSettings.AllowDevicesToConnectToWiFi = connectToWifi;
                        AllowDevicesToConnectToWiFiChanged?.Invoke(this, EventArgs.Empty);
                    }
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.allowDataTransfer))
                {
                    // This flag and the others set directly are assigned without comparison and
                    // raise no event, so listeners learn of them only by reading GlobalSettings.
                    GlobalSettings.AllowDataTransfer = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.allowBackupAndRecovery))
                {
                    GlobalSettings.AllowBackupAndRecovery = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.googleRegistration))
                {
                    GlobalSettings.AllowGoogleRegistration = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.allowMarketingOffer))
                {
                    GlobalSettings.AllowMarketingOffers = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.allowSupportChat))
                {
                    GlobalSettings.AllowSupportChat = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.companyLogo))
                {
                    GlobalSettings.AllowCompanyLogo = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.loans))
                {
                    var isAllowLoansValue = configure.value.Equals("true");
                    var isChanged = GlobalSettings.AllowLoans != isAllowLoansValue;
                    if (isChanged)
                    {
                        GlobalSettings.AllowLoans = isAllowLoansValue;
                        AllowLoansChanged?.Invoke(this, EventArgs.Empty);
                    }
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.player))
                {
                    var allowPlayerValue = configure.value.Equals("true");
                    var isChanged = GlobalSettings.AllowPlayer != allowPlayerValue;
                    if (isChanged)
                    {
                        GlobalSettings.AllowPlayer = allowPlayerValue;
                        AllowPlayerChanged?.Invoke(this, EventArgs.Empty);
                    }
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.geoActivity))
                {
                    var allowGeoActivity = configure.value.Equals("true");
                    var isChanged = GlobalSettings.AllowGeoActivity != allowGeoActivity;
                    if (isChanged)
                    {
                        GlobalSettings.AllowGeoActivity = allowGeoActivity;
                        AllowGeoActivityChanged?.Invoke(this, EventArgs.Empty);
                    }
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.addImeiToMarketingOfferLink))
                {
                    GlobalSettings.AddImeiToMarketingOfferQr = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.useBackups))
                {
                    GlobalSettings.UseBackups = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.installAppsForOperators))
                {
                    GlobalSettings.InstallAppsForOperators = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.imeiIsRequired))
                {
                    GlobalSettings.ImeiIsRequired = configure.value.Equals("true");
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.saveClientPhoneNumbers))
                {
                    var saveClientPhoneNumbers = configure.value.Equals("true");
                    var isChanged = GlobalSettings.SaveClientPhoneNumbers != saveClientPhoneNumbers;
                    if (isChanged)
                    {
                        GlobalSettings.SaveClientPhoneNumbers = saveClientPhoneNumbers;
                        SaveClientPhoneNumbersChanged?.Invoke(this, EventArgs.Empty);
                    }
                    continue;
                }

                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.replaceAPK))
                {
                    // The text is converted to the replace type by the
                    // ConvertReplaceApkToReplaceType extension.
                    GlobalSettings.ReplaceAPK = configure.value.ConvertReplaceApkToReplaceType();
                    continue;
                }

                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.googleCloudClientId))
                {
                    // The four Google Cloud credential values are written as received into the
                    // nested credential objects, which must already exist in GlobalSettings.
                    GlobalSettings.GoogleCloudCredential.ClientSecrets.ClientId = configure.value;
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.googleCloudClientSecret))
                {
                    GlobalSettings.GoogleCloudCredential.ClientSecrets.ClientSecret = configure.value;
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.googleCloudAccessToken))
                {
                    GlobalSettings.GoogleCloudCredential.TokenResponse.AccessToken = configure.value;
                    continue;
                }
                if (configure.attributeInfo.label.Equals(AppConfig.SettingKeys.CompanyAttributeKeys.googleCloudRefreshToken))
                {
                    GlobalSettings.GoogleCloudCredential.TokenResponse.RefreshToken = configure.value;
                    continue;
                }
            }
        }

        /// <summary>
        /// Replaces the current user with a new account built from the server model. Anything set
        /// on the previous account, such as the sales point fields filled by
        /// ConfigureFromSalesPointInfoAsync, is lost until that method runs again. The method
        /// awaits nothing, so it completes synchronously.
        /// </summary>
        public async Task ConfigureUserAsync(UserApiModel userApiModel)
        {
            LocalSettings.CurrentUser = new UserAccount(userApiModel.id, userApiModel.name, userApiModel.email, userApiModel.login,
                userApiModel.companyName, userApiModel.userType, userApiModel.userStatus);

            if (userApiModel.attributes != null)
            {
                foreach (var userAttribute in userApiModel.attributes)
                {
                    if (userAttribute.attributeInfo != null)
                    {
                        // The locale attribute is stored and the language name recorded, but the
                        // app culture is not switched here; that happens only through
                        // ConfigureNewLanguage or SetAppCulture.
                        if (userAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.UserAttributeKeys.locale))
                        {
                            LocalSettings.UserAttributes[AppConfig.SettingKeys.UserAttributeKeys.locale] = userAttribute;
                            LocalSettings.CurrentLanguage = userAttribute.value;
                            continue;
                        }
                        // Attributes with any other label are neither stored nor applied.
                        if (userAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.UserAttributeKeys.allowDevicesConnectToInternet))
                            ApplyAllowDevicesConnectToInternet(userAttribute);
                    }

                }
            }

            // When the server sends no operators or an empty array, the new account keeps whatever
            // Operators value its constructor gave it.
            if (userApiModel.operators is null || userApiModel.operators.Length <= 0)
            {
                return;
            }

            LocalSettings.CurrentUser.Operators = userApiModel.operators;
        }

        /// <summary>
        /// Returns the pending path result and clears it in the same step. Each result of
        /// ConfigureCustomPackagePath can therefore be read once, by this property or by
        /// PathResultInfo.
        /// </summary>
        public FileMoveResult TakePendingSettings
        {
            get
            {
                var result = pendingSettings;
                pendingSettings = null;
                return result;
            }
        }

        /// <summary>
        /// Stores the attribute and sets the internet flag. The comparison ignores case, so "True"
        /// and "true" both enable it, unlike the exact match used for company flags.
        /// </summary>
        private bool ApplyAllowDevicesConnectToInternet(UserAttribute userAttribute)
        {
            if (userAttribute == null)
            {
                return false;
            }

            LocalSettings.UserAttributes[AppConfig.SettingKeys.UserAttributeKeys.allowDevicesConnectToInternet] = userAttribute;
            LocalSettings.IsNeedConnectDeviceToInternet = userAttribute.value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
            return true;
        }

        /// <summary>
        /// Does what the locale branch of ConfigureUserAsync does and also applies the culture. It
        /// returns true only when SetAppCulture finds a matching installed language.
        /// </summary>
        private bool ApplyLanguage(UserAttribute userAttribute)
        {
            LocalSettings.UserAttributes[AppConfig.SettingKeys.UserAttributeKeys.locale] = userAttribute;
            LocalSettings.CurrentLanguage = userAttribute.value;
            return SetAppCulture() != null;
        }

        /// <summary>
        /// Fills the sales point fields of the current user and then applies the sales point
        /// attributes. CurrentUser must already be set, which ConfigureUserAsync ensures. The
        /// result is false for a null model, and also when the model has no attributes, even though
        /// the location fields were updated.
        /// </summary>
        public async Task<bool> ConfigureFromSalesPointInfoAsync(SalesPointApiModel salesPointApiModel)
        {
            loggingManager.WriteLogLocal("Start Set Sales Point Settings");
            if (salesPointApiModel == null)
            {
                return false;
            }

            LocalSettings.CurrentUser.CityName = salesPointApiModel.city;
            LocalSettings.CurrentUser.SalesPointName = salesPointApiModel.name;
            LocalSettings.CurrentUser.CountryName = salesPointApiModel.country;
            LocalSettings.CurrentUser.SalesPointId = salesPointApiModel.id;
            // A missing operator list becomes an empty array, so readers of OperatorIds never see
            // null from this path.
            LocalSettings.CurrentUser.OperatorIds = salesPointApiModel.operatorIds ?? Array.Empty<Int64>();
            LocalSettings.CurrentUser.StoreLatitude = salesPointApiModel.latitude;
            LocalSettings.CurrentUser.StoreLongitude = salesPointApiModel.longitude;
            return await ApplySalesPointAttributesAsync(salesPointApiModel.attributes);
        }

        private async Task<bool> ApplySalesPointAttributesAsync(SalesPointAttribute[] salesPointAttributes)
        {
            if (salesPointAttributes == null)
            {
                return false;
            }

            // Because of ConfigureAwait(false), the loop below and the events it raises can
            // continue on a thread-pool thread rather than the caller's context. Handlers that
            // touch the UI must marshal back themselves.
            await Task.Delay(1).ConfigureAwait(false);
            foreach (var salesPointAttribute in salesPointAttributes)
            {
                // Attributes without info are skipped entirely, so they also do not trigger the
                // WiFi event at the end of the loop.
                if (salesPointAttribute.attributeInfo == null) { continue; }

                if (salesPointAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.SalesPointAttributeKeys.typeOfNetworkWifi))
                {
                    ApplyWiFiType(salesPointAttribute);
                }
                else if (salesPointAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.SalesPointAttributeKeys.passwordNetworkWifi))
                {
                    ApplyWiFiPassword(salesPointAttribute);
                }
                else if (salesPointAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.SalesPointAttributeKeys.nameOfNetworkWifi))
                {
                    ApplyWiFiSsid(salesPointAttribute);
                }
                else if (salesPointAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.SalesPointAttributeKeys.shouldPhoneBeCounted))
                {
                    ApplyShouldPhoneBeCounted(salesPointAttribute);
                }
                else if (salesPointAttribute.attributeInfo.label.Equals(AppConfig.SettingKeys.SalesPointAttributeKeys.minuteOfSilence))
                {
                    ApplyMinuteOfSilence(salesPointAttribute);
                }

                // This runs once for every attribute that has info, whatever its label. A list of
                // five sales point attributes raises AllowDevicesToConnectToWiFiChanged five
                // times, even when no WiFi value changed.
                AllowDevicesToConnectToWiFiChanged?.Invoke(this, EventArgs.Empty);
            }
            return true;
        }

        private bool ApplyWiFiType(SalesPointAttribute salesPointAttribute)
        {
            if (salesPointAttribute == null)
            {
                return false;
            }

            // An incoming attribute replaces the stored one when no attribute is stored under this
            // label yet, or when it carries a value. A null value therefore never overwrites an
            // existing entry. On a first load a null value is stored, and ParseWiFiType turns it
            // into Open.
            var isNeedAddAttribute = !LocalSettings.SalesPointAttributes.ContainsKey(AppConfig.SettingKeys.SalesPointAttributeKeys.typeOfNetworkWifi)
                || salesPointAttribute.value != null;
            if (isNeedAddAttribute)
            {
                LocalSettings.SalesPointAttributes[AppConfig.SettingKeys.SalesPointAttributeKeys.typeOfNetworkWifi] = salesPointAttribute;
                LocalSettings.WiFiSettings.nTYPE = ParseWiFiType(salesPointAttribute.value);
            }
            return true;
        }

        private bool ApplyWiFiSsid(SalesPointAttribute salesPointAttribute)
        {
            if (salesPointAttribute == null)
            {
                return false;
            }

            // Same rule as the WiFi type: a null SSID is kept only when no SSID attribute is
            // stored yet.
            var isNeedAddAttribute = !LocalSettings.SalesPointAttributes.ContainsKey(AppConfig.SettingKeys.SalesPointAttributeKeys.nameOfNetworkWifi)
                || salesPointAttribute.value != null;
            if (isNeedAddAttribute)
            {
                LocalSettings.SalesPointAttributes[AppConfig.SettingKeys.SalesPointAttributeKeys.nameOfNetworkWifi] = salesPointAttribute;
                LocalSettings.WiFiSettings.nSSID = salesPointAttribute.value;
            }
            return true;
        }

        private bool ApplyWiFiPassword(SalesPointAttribute salesPointAttribute)
        {
            if (salesPointAttribute == null)
            {
                return false;
            }

            // Same rule again for the password: a stored password is not replaced by a null value.
            var isNeedAddAttribute = !LocalSettings.SalesPointAttributes.ContainsKey(AppConfig.SettingKeys.SalesPointAttributeKeys.passwordNetworkWifi)
                || salesPointAttribute.value != null;
            if (isNeedAddAttribute)
            {
                LocalSettings.SalesPointAttributes[AppConfig.SettingKeys.SalesPointAttributeKeys.passwordNetworkWifi] = salesPointAttribute;
                LocalSettings.WiFiSettings.nPASS = salesPointAttribute.value;
            }
            return true;
        }

        private void ApplyShouldPhoneBeCounted(SalesPointAttribute salesPointAttribute)
        {
            // A sales point can also drive the client phone number flag in GlobalSettings, using
            // the same exact "true" match and change event as the company attribute of the same
            // meaning. Whichever source is applied last decides the value.
            var saveClientPhoneNumbers = salesPointAttribute.value.Equals("true");
            var isChanged = GlobalSettings.SaveClientPhoneNumbers != saveClientPhoneNumbers;
            if (isChanged)
            {
                GlobalSettings.SaveClientPhoneNumbers = saveClientPhoneNumbers;
                SaveClientPhoneNumbersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void ApplyMinuteOfSilence(SalesPointAttribute salesPointAttribute)
        {
            var curMinuteOfSilence = LocalSettings.CurrentUser.MinuteOfSilenceTime;
            // The result of TryParse is ignored, and on failure the out value is TimeSpan.Zero. An
            // unparsable text, for example "ten", therefore sets the time to zero and raises the
            // event if the old time was not zero; "00:01:00" sets one minute.
            TimeSpan.TryParse(salesPointAttribute.value, out TimeSpan minuteOfSilence);
            if (curMinuteOfSilence != minuteOfSilence)
            {
                LocalSettings.CurrentUser.MinuteOfSilenceTime = minuteOfSilence;
                MinuteOfSilenceTimeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Switches the custom package folder and records the outcome as the pending result. A null
        /// path is treated as empty, which means clearing the folder; it skips the access test and
        /// is always accepted.
        /// </summary>
        public FileMoveResult ConfigureCustomPackagePath(string customPackagPath, bool saveInLocalSettings = false)
        {
            var result = new FileMoveResult(LocalSettings.CustomPackagesPath, customPackagPath ?? string.Empty);
            if (!string.IsNullOrEmpty(result.NewPath) && !driveManager.TestAccessTo(result.NewPath))
            {
                // When the folder cannot be accessed, CustomPackagesPath keeps its old value,
                // nothing is saved, and the pending result carries the error message.
                pendingSettings = result.WithError("No access to the folder");
                return pendingSettings;
            }

            LocalSettings.CustomPackagesPath = result.NewPath;
            // Without saveInLocalSettings the new path lives only in memory until the next
            // SaveSettingsLocal call.
            if (saveInLocalSettings)
            {
                SaveSettingsLocal();
            }

            pendingSettings = result;
            return result;
        }

        /// <summary>
        /// Applies WiFi credentials from the UI. It returns false and raises nothing when the
        /// argument is null or its type, SSID and password all equal the current ones.
        /// </summary>
        public bool SetNewWifiSettings(WiFiCredentials wiFiSettings)
        {
            if (wiFiSettings == null || (WiFiSettings.nTYPE == wiFiSettings.nTYPE && WiFiSettings.nSSID == wiFiSettings.nSSID && WiFiSettings.nPASS == wiFiSettings.nPASS))
            {
                return false;
            }

            // Only attributes already stored under the label get the new value. A missing label is
            // skipped, and the credentials below are still replaced.
            void SetSalesPointAttribute(string label, string value)
            {
                LocalSettings.SalesPointAttributes.TryGetValue(label, out SalesPointAttribute salesPointAttribute);
                salesPointAttribute?.SetValue(value);
            }

            // The enum is stored by name, for example "Wpa", which is the form ParseWiFiType reads
            // back.
            SetSalesPointAttribute(AppConfig.SettingKeys.SalesPointAttributeKeys.typeOfNetworkWifi, wiFiSettings.nTYPE.ToString());
            SetSalesPointAttribute(AppConfig.SettingKeys.SalesPointAttributeKeys.nameOfNetworkWifi, wiFiSettings.nSSID);
            SetSalesPointAttribute(AppConfig.SettingKeys.SalesPointAttributeKeys.passwordNetworkWifi, wiFiSettings.nPASS);
            LocalSettings.WiFiSettings = (WiFiCredentials)wiFiSettings.Clone();
            AllowDevicesToConnectToWiFiChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Returns only the user attributes flagged as changed; UpdateGlobalSettingsAsync sends
        /// exactly this set.
        /// </summary>
        public UserAttribute[] GetAllUserAttributesForSave() => LocalSettings.UserAttributes.Values.Where(a => a.IsChanged).ToArray();

        /// <summary>
        /// Returns only the changed sales point attributes, the set sent to the server.
        /// </summary>
        public SalesPointAttribute[] GetAllSalesPointAttributesForSave() => LocalSettings.SalesPointAttributes.Values.Where(a => a.IsChanged).ToArray();

        // Sends the attributes changed on this computer to the server, then keeps the settings locally.
        public async Task UpdateGlobalSettingsAsync()
        {
            // The cloud manager is fetched from the service locator at call time, not injected
            // like the other dependencies.
            var cloudStorageManager = PackageAssistant.DI.ServiceLocator.CloudStorageManager;
            try
            {
                if (IsNeedSaveUserSettingsToServer)
                {
                    await cloudStorageManager.SaveUsersAttributesAsync(GetAllUserAttributesForSave());
                    // Flags are cleared only after the save call returns without throwing. If it
                    // throws, the flags stay set and the same attributes are sent again next time.
                    foreach (var userAttribute in LocalSettings.UserAttributes.Values) { userAttribute.IsChanged = false; }
                }

                // If the user attribute save throws, control jumps to the catch and the sales
                // point attributes are not sent in this call.
                if (IsNeedSaveSalesPointSettingsToServer)
                {
                    await cloudStorageManager.SaveSalesPointAttributesAsync(GetAllSalesPointAttributesForSave());
                    foreach (var salesPointAttribute in LocalSettings.SalesPointAttributes.Values) { salesPointAttribute.IsChanged = false; }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers never see a server failure from this
                // method.
                loggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(UpdateGlobalSettingsAsync)), true);
            }

            // The local save runs whether or not the server calls succeeded, so local edits are
            // kept even when offline.
            SaveSettingsLocal();
        }

        /// <summary>
        /// Both files are written even if the first write fails. The first item reports the local
        /// settings write and the second the global settings write.
        /// </summary>
        public Tuple<bool, bool> SaveSettingsLocal()
        {
            var isSaveLocalSettings = driveManager.SaveLocalSettings(LocalSettings);

            var isSaveGlobalSettings = driveManager.SaveGlobalSettings(GlobalSettings);

            return new Tuple<bool, bool>(isSaveLocalSettings, isSaveGlobalSettings);
        }

        /// <summary>
        /// Switches to a language given by the name stored in CurrentLanguage. Null, empty or
        /// unchanged names return at once, so the culture is not reloaded for the current language.
        /// </summary>
        public void ConfigureNewLanguage(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return;
            }

            if (LocalSettings.CurrentLanguage.Equals(language))
            {
                return;
            }

            LocalSettings.UserAttributes.TryGetValue(AppConfig.SettingKeys.UserAttributeKeys.locale, out UserAttribute languageAttribute);
            // The locale attribute is updated only if one was received from the server; the result
            // of SetAppCulture is not checked, so an unknown name is stored without switching
            // culture.
            languageAttribute?.SetValue(language);

            LocalSettings.CurrentLanguage = language;
            SetAppCulture();
        }

        /// <summary>
        /// Changes the internet flag from the UI and mirrors it into the user attribute when one is
        /// stored. An unchanged value returns early, leaving the attribute untouched.
        /// </summary>
        public void SetIsNeedConnectDeviceToInternet(bool isNeedConnectDeviceToInternet)
        {

            if (LocalSettings.IsNeedConnectDeviceToInternet == isNeedConnectDeviceToInternet)
            {
                return;
            }

            LocalSettings.UserAttributes.TryGetValue(AppConfig.SettingKeys.UserAttributeKeys.allowDevicesConnectToInternet, out UserAttribute userAttribute);
            // bool.ToString gives "True" or "False"; lowering it gives "true" or "false", the text
            // the server attributes use.
            userAttribute?.SetValue(isNeedConnectDeviceToInternet.ToString().ToLower());

            LocalSettings.IsNeedConnectDeviceToInternet = isNeedConnectDeviceToInternet;
        }

        /// <summary>
        /// Finds the installed language whose capitalized native name equals CurrentLanguage, so
        /// that setting holds a native name rather than a culture code. It returns null when none
        /// matches. It returns the language without reloading when that culture is already active.
        /// </summary>
        private LanguageInfo SetAppCulture()
        {
            var lInfo = Plugin.Localization.CrossLocalization.Current.Languages.FirstOrDefault(l => StringExtensions.Capitalize(l.NativeName).Equals(LocalSettings.CurrentLanguage));
            if (lInfo == null) { return null; }

            if (CrossLocalization.Current.CurrentCulture.Name.Equals(lInfo.Name)) { return lInfo; }

            // The current application must be a PackageAssistantApp, since the cast throws for any
            // other application type.
            var app = (PackageAssistantApp)System.Windows.Application.Current;
            app.LoadLocalization(lInfo.Name);

            // The chosen culture name is saved in the app settings before listeners are notified.
            AppSettings.Settings.Localization = lInfo.Name;
            AppSettings.Settings.Save();

            // Dispatcher.Invoke runs the notification on the UI thread and waits for it, so this
            // works when SetAppCulture is called from a background thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                PackageAssistantApp.NotifyLocalizationChanged();
            });
            return lInfo;

        }


    }
}
