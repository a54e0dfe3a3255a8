using System.Collections.Generic;
using Newtonsoft.Json;
using PackageAssistant.Api.Models;

namespace App
{
    /// <summary>
    /// Settings of this computer and its signed-in user, saved in the settings folder.
    /// </summary>
    public class LocalSettingsData
    {
        public UserAccount CurrentUser { get; set; } = new UserAccount();

        public string CurrentLanguage { get; set; } = string.Empty;

        public string CustomPackagesPath { get; set; } = string.Empty;

        [JsonIgnore]
        public string LocalPackagesFolder => CustomPackagesPath;

        public bool IsNeedConnectDeviceToInternet { get; set; }

        public WiFiCredentials WiFiSettings { get; set; } = new WiFiCredentials();

        public Dictionary<string, UserAttribute> UserAttributes { get; set; } = new Dictionary<string, UserAttribute>();

        public Dictionary<string, SalesPointAttribute> SalesPointAttributes { get; set; } = new Dictionary<string, SalesPointAttribute>();
    }
}
