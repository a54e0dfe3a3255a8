/*
 * Sales point record as exchanged with the server, with its vendor, users, bundles, operators and
 * savable attributes.
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class SalesPointApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string country { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string city { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string status { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string latitude { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string longitude { get; set; }= string.Empty;
        public VendorApiModel vendor { get; set; }
        public string[] userIds { get; set; }
        /// <summary>
        /// With no initializer this array stays null when the key is missing; on writing a null is
        /// left out, while a null userIds or operatorIds is written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string[] bundleIds { get; set; }
        public long[] operatorIds { get; set; }
        public SalesPointAttribute[] attributes { get; set; }
    }

    /// <summary>
    /// Attributes track edits through SetValue, so changed values can be told apart from loaded
    /// ones.
    /// </summary>
    public class SalesPointAttribute : BaseAttributeForSave { }
}
