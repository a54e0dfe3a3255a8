using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using PackageAssistant.Data.Enums;

namespace App
{
    /// <summary>
    /// Settings of the company, taken from its attributes on the server and saved in the settings folder.
    /// </summary>
    public class GlobalSettings
    {
        public string CompanyId { get; set; } = string.Empty;

        public int MinimalMemory { get; set; }

        public int OfflineMaxTime { get; set; }

        public int HoursWithoutSynchronization { get; set; }

        public ReplaceApk ReplaceAPK { get; set; } = ReplaceApk.AsUserChose;

        public bool AllowLocalPackages { get; set; }

        public bool AllowDevicesToConnectToWiFi { get; set; }

        public bool AllowDataTransfer { get; set; }

        public bool AllowBackupAndRecovery { get; set; }

        public bool AllowGoogleRegistration { get; set; }

        public bool AllowMarketingOffers { get; set; }

        public bool AllowSupportChat { get; set; }

        public bool AllowCompanyLogo { get; set; }

        public bool AllowLoans { get; set; }

        public bool AllowPlayer { get; set; }

        public bool AllowGeoActivity { get; set; }

        public bool AddImeiToMarketingOfferQr { get; set; }

        public bool UseBackups { get; set; }

        public bool InstallAppsForOperators { get; set; }

        public bool ImeiIsRequired { get; set; }

        public bool SaveClientPhoneNumbers { get; set; }

        public GoogleCloudCredential GoogleCloudCredential { get; set; } = new GoogleCloudCredential();
    }

    /// <summary>
    /// The company's Google account that the operator apps' install log is written with.
    /// </summary>
    public class GoogleCloudCredential
    {
        public ClientSecrets ClientSecrets { get; set; } = new ClientSecrets();

        public Google.Apis.Auth.OAuth2.Responses.TokenResponse TokenResponse { get; set; } = new Google.Apis.Auth.OAuth2.Responses.TokenResponse();

        public bool IsExists() => !string.IsNullOrEmpty(ClientSecrets.ClientId) && !string.IsNullOrEmpty(ClientSecrets.ClientSecret)
            && !string.IsNullOrEmpty(TokenResponse.RefreshToken);

        public UserCredential akf()
        {
            var host = AppSettings.Settings.GoogleApisHost;
            var flow = string.IsNullOrEmpty(host)
                ? new GoogleAuthorizationCodeFlow(new GoogleAuthorizationCodeFlow.Initializer { ClientSecrets = ClientSecrets })
                : new AuthorizationCodeFlow(new AuthorizationCodeFlow.Initializer(GoogleAuthConsts.OidcAuthorizationUrl, host + "/token") { ClientSecrets = ClientSecrets });
            return new UserCredential(flow, "user", TokenResponse);
        }
    }
}
