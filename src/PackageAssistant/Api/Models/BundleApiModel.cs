/*
 * Turns a server bundle into a GlobalApkFilter. The mobile app ids of the bundle's market items go
 * to the ApkManager from the service locator, which returns the matching Apk objects. The bundle
 * attributes set the filter's two flags.
 */
using App;
using Newtonsoft.Json;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PackageAssistant.Api.Models
{
    public class BundleApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; } = string.Empty;
        public VendorApiModel vendor { get; set; }
        public MobileAppInfo[] retailMarketItems { get; set; }
        public BundleAttribute[] attributes { get; set; }

        public GlobalApkFilter ToPAApkFilter()
        {
            List<Apk> apks = ServiceLocator.ApkManager.GetApksBy(retailMarketItems.Select(item => item.mobileAppId).ToArray());
            var bundleAttributesInfo = new BundleAttributesInfo(attributes);

            return new GlobalApkFilter(id, apks, bundleAttributesInfo.FixedPackage, bundleAttributesInfo.InRequiredList, name);
        }

        /// <summary>
        /// Both flags stay false unless an attribute with the matching label holds "true" in any
        /// letter case; "1" or "yes" give false, and the last matching attribute wins.
        /// </summary>
        private class BundleAttributesInfo
        {
            public bool FixedPackage { get; private set; }
            public bool InRequiredList { get; private set; }

            public BundleAttributesInfo(BundleAttribute[] attributes)
            {
                if (attributes == null)
                    return;

                foreach (var attribute in attributes)
                {
                    // Attributes lacking attribute info are skipped.
                    if (attribute.attributeInfo == null)
                        continue;

                    if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.BundleAttributes.FixedPackageName))
                    {
                        FixedPackage = attribute.value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                    else if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.BundleAttributes.InRequiredListName))
                    {
                        InRequiredList = attribute.value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Bundle attributes use the shared attribute fields unchanged.
    /// </summary>
    public class BundleAttribute : BaseAttribute { }
}
