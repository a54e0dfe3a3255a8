/*
 * Server mobile app with its APKs and attributes, turned into the client's Apk. ToPAApk filters
 * the APKs by the retailer's checked ids and converts each one through ApkApiModel.ToPAApkFile. It
 * takes the app version from the APK with the highest version code. A private helper reads the
 * install flags, operator and priority.
 */
using App;
using Newtonsoft.Json;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using System;
using System.Linq;

namespace PackageAssistant.Api.Models
{
    public class MobileAppApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string packageName { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string appLabel { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string parentNodeId { get; set; } = string.Empty;
        /// <summary>
        /// A private field still takes part in JSON because Newtonsoft.Json reads and writes
        /// private members marked with JsonProperty; it is passed on to Apk.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        private long operatorId;
        [JsonProperty(PropertyName = "mobileAppAttributes")]
        public MobileAppAttribute[] attributes { get; set; }
        public ApkApiModel[] apks { get; set; }

        // The app with the APK files the retailer checked; an app without any is left out (null).
        public Apk ToPAApk(string retailMarketItemId, string[] checkedApkIds, ILocalDriveManager localDriveManager, ILoggingManager loggingManager = null)
        {
            // A null checkedApkIds means no filter and keeps every APK, while an empty array keeps
            // none; a null apks list counts as empty.
            var checkedApks = (apks ?? new ApkApiModel[0]).Where(apk => checkedApkIds == null || checkedApkIds.Contains(apk.id)).ToArray();
            if (checkedApks.Length == 0)
                return null;

            var attributesInfo = new MobileAppAttributesInfo(attributes);
            // The index is the position among the checked APKs, so the file names are numbered 0,
            // 1, 2 in server order.
            var apkFiles = checkedApks.Select((apk, index) => apk.ToPAApkFile(packageName, index, retailMarketItemId, appLabel, localDriveManager, loggingManager)).ToList();

            // The version comes from the file with the highest VersionCode; OrderByDescending
            // keeps list order for ties, so with codes 10, 12, 12 the first 12 wins. The icon name
            // is the package name plus ".png".
            return new Apk(appLabel, id, packageName + ".png", apkFiles.OrderByDescending(apkFile => apkFile.VersionCode).First().Version, packageName, apkFiles, operatorId,
                localDriveManager, loggingManager, attributesInfo.APKRequiredForInstall, attributesInfo.APKRunAfterInstall, attributesInfo.APKOperator, attributesInfo.APKPriority);
        }

        private class MobileAppAttributesInfo
        {
            public bool APKRequiredForInstall { get; private set; }
            public bool APKRunAfterInstall { get; private set; }
            /// <summary>
            /// Stays 255 when no priority attribute is present or its value is not a byte, such as
            /// "300" or "-1".
            /// </summary>
            public byte APKPriority { get; private set; } = 255;
            public string APKOperator { get; private set; }

            public MobileAppAttributesInfo(MobileAppAttribute[] attributes)
            {
                if (attributes == null)
                    return;

                foreach (var attribute in attributes)
                {
                    if (attribute.attributeInfo == null)
                        continue;

                    if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.MobileAppAttributes.RequiredForInstallName))
                    {
                        // Only "true" in any letter case sets a flag; any other value clears it.
                        APKRequiredForInstall = attribute.value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                    else if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.MobileAppAttributes.RunAfterInstallName))
                    {
                        APKRunAfterInstall = attribute.value.Equals("true", StringComparison.CurrentCultureIgnoreCase);
                    }
                    else if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.MobileAppAttributes.PriorityName))
                    {
                        byte outVal = 0;
                        if (Byte.TryParse(attribute.value, out outVal))
                            APKPriority = outVal;
                    }
                    else if (attribute.attributeInfo.label.Equals(AppConfig.SettingKeys.MobileAppAttributes.OperatorName))
                    {
                        // Lowercased with the current culture.
                        APKOperator = attribute.value.ToLower();
                    }
                }
            }
        }
    }

    public class MobileAppAttribute : BaseAttribute
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string mobileAppId { get; set; } = string.Empty;
    }
}
