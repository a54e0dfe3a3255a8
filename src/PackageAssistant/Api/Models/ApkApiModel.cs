/*
 * Server description of one APK and its attributes, turned into the client's ApkFileInfo.
 * ToPAApkFile uses a private helper to read the version, minimum SDK and install referrer
 * receivers out of the attribute list. It then builds the install file name, cleans the
 * architecture list and hands all of it, with the caller's drive and logging managers, to the
 * ApkFileInfo constructor. The caller supplies the package name, the label and the APK's index
 * among the app's checked APKs.
 */
using System;
using System.Linq;
using App;
using Newtonsoft.Json;
using PackageAssistant.DI.Interfaces;

namespace PackageAssistant.Api.Models
{
    public class ApkApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string originalApkFilename { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string supportedArchitectures { get; set; } = string.Empty;
        /// <summary>
        /// Bound to the "abis" key; ToPAApkFile reads this array, not the supportedArchitectures
        /// string.
        /// </summary>
        [JsonProperty("abis")]
        public string[] supportedArchitecturesArray { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string mobileAppId { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long versionCode { get; set; }
        public ApkAttribute[] attributes { get; set; }
        /// <summary>
        /// Not part of the JSON; it is only set in memory.
        /// </summary>
        [JsonIgnore]
        public bool IsActive { get; set; }

        public ApkFileInfo ToPAApkFile(string packageNameOfMobileApp, int numbetOfRigisteredApkInMobileApp, string retailMarketItemId, string labelOfMobileApp, ILocalDriveManager localDriveManager, ILoggingManager loggingManager = null)
        {
            var apkAttributesInfo = new ApkAttributesInfo(attributes);
            // The name is package_index_version.versionCode plus the original extension:
            // "com.example.app", index 1, version "2.0", versionCode 20 and "base.apk" give
            // "com.example.app_1_2.0.20.apk"; with no version attribute it becomes
            // "com.example.app_1_.20.apk".
            string apkInstallFilename = $"{packageNameOfMobileApp}_{numbetOfRigisteredApkInMobileApp}_{apkAttributesInfo.Version}.{versionCode}{System.IO.Path.GetExtension(originalApkFilename)}";
            long serverSize = 0;
            string serverChecksum = string.Empty;
            // Underscores become hyphens before Distinct, so "x86_64" and "x86-64" collapse into
            // one "x86-64" entry.
            string[] supportedArchitectures = supportedArchitecturesArray.Select(architecture => architecture.Replace("_", "-")).Distinct().ToArray();

            return new ApkFileInfo(mobileAppId, id, retailMarketItemId, apkInstallFilename, serverSize, serverChecksum, apkAttributesInfo.Version, versionCode,
                            supportedArchitectures, apkAttributesInfo.MinSdkVersion, packageNameOfMobileApp, labelOfMobileApp, apkAttributesInfo.InstallReferrerResivers, localDriveManager, loggingManager);
        }

        /// <summary>
        /// With a null list every value keeps its default: an empty version, MinSdkVersion 0 and no
        /// receivers.
        /// </summary>
        private class ApkAttributesInfo
        {
            public string Version { get; private set; } = string.Empty;
            public int MinSdkVersion { get; private set; }
            public string[] InstallReferrerResivers { get; private set; } = new string[0];

            public ApkAttributesInfo(ApkAttribute[] attributes)
            {
                if (attributes == null)
                    return;

                foreach (var attribute in attributes)
                {
                    // Attributes without attribute info are skipped; labels are compared exactly,
                    // and a later attribute with the same label overwrites an earlier one.
                    if (attribute.attributeInfo == null)
                        continue;

                    if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.ApkAttributes.VersionName))
                    {
                        Version = attribute.value;
                    }
                    else if(attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.ApkAttributes.MinSdkVersionName))
                    {
                        int outVal = 0;
                        // A value that is not an int, such as "21a", leaves the previous
                        // MinSdkVersion in place.
                        if (Int32.TryParse(attribute.value, out outVal))
                            MinSdkVersion = outVal;
                    }
                    else if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.ApkAttributes.InstallReferrerReceiversName))
                    {
                        // Split keeps empty entries, so "a;b;" yields three receivers, the last
                        // one empty.
                        InstallReferrerResivers = attribute.value.Split(';');
                    }
                }
            }
        }
    }

    public class ApkAttribute : BaseAttribute
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string apkId { get; set; } = string.Empty;
    }

    public class AttributeInfoApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string label { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string comments { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string type { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string valueType { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string defaultValue { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string xpathMapping { get; set; } = string.Empty;
        public string[] permittedValues { get; set; }
    }
}
