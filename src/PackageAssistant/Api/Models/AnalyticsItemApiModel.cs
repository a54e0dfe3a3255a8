/*
 * Describes one analytics event about a phone and an app install, sent to the server as JSON. Four
 * properties are renamed on the wire (status, event, isStarted, operator), and the rest keep their
 * own names.
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class AnalyticsItemApiModel
    {
        /// <summary>
        /// Empty constructor for callers and deserializers that fill the properties one by one.
        /// </summary>
        public AnalyticsItemApiModel(){ }

        public string dateTime { get; set; }
        public long companyId { get; set; }
        /// <summary>
        /// These nullable ids have no NullValueHandling, so an unset one is written as a JSON null
        /// rather than left out.
        /// </summary>
        public long? salesPointId { get; set; }
        public long userId { get; set; }
        public string phone { get; set; }
        public string phoneModel { get; set; }
        public string phoneSerial { get; set; }
        public string phoneImei { get; set; }
        public string phoneImei2 { get; set; }
        public string abi { get; set; }
        public string androidVersion { get; set; }
        public string androidId { get; set; }
        public long mobileAppId { get; set; }
        public long? apkId { get; set; }
        public long? bundleId { get; set; }
        [JsonProperty("status")]
        public string installStatus { get; set; }
        public string duration { get; set; }
        [JsonProperty("event")]
        public string analyticsEvent { get; set; }
        [JsonProperty("isStarted")]
        public bool apkWasRunned { get; set; }
        public string computerName { get; set; }
        public string packageName { get; set; }
        public string appLabel { get; set; }
        public bool phoneIsOnline { get; set; }
        public string programVersion { get; set; }
        [JsonProperty("operator")]
        public string phoneOperator { get; set; }
        public string[] phoneNumbers { get; set; }
    }
}
