/*
 * Vendor reference holding its own id and its company id; JSON nulls leave both as empty strings.
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class VendorApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string companyId { get; set; } = string.Empty;
    }
}
