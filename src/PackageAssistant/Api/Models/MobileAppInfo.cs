/*
 * Retail market item that links a mobile app with the APK ids the retailer checked. ToPAApk hands
 * both, together with this item's id, to MobileAppApiModel.ToPAApk, which returns null when no APK
 * is left.
 */
using Newtonsoft.Json;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;

namespace PackageAssistant.Api.Models
{
    public class MobileAppInfo
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string mobileAppId { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string retailMarketItemId { get; set; } = string.Empty;
        public VendorApiModel vendor { get; set; }
        public MobileAppApiModel mobileApp { get; set; }
        public string[] checkedApkIds { get; set; }
        public BundleApiModel[] bundles { get; set; }

        /// <summary>
        /// mobileApp must be set before this is called.
        /// </summary>
        public Apk ToPAApk(string salesPointId, ILocalDriveManager localDriveManager, ILoggingManager loggingManager = null)
        {
            return mobileApp.ToPAApk(retailMarketItemId, checkedApkIds, localDriveManager, loggingManager);
        }
    }
}
