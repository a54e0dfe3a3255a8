/*
 * Listing texts for one package in one language, as the server's JSON sends them; each property
 * binds to the camelCase key named in its attribute.
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models.Market
{
    public class MarketLocalizationInfoDto
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "packageInfoDto")]
        public string PackageInfoDto { get; set; }

        [JsonProperty(PropertyName = "localizationCode")]
        public string LocalizationCode { get; set; }

        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "descriptionShort")]
        public string DescriptionShort { get; set; }

        /// <summary>
        /// The JSON key is spelled "resentChanges", and a differently spelled key would no longer
        /// bind.
        /// </summary>
        [JsonProperty(PropertyName = "resentChanges")]
        public string ResentChanges { get; set; }
    }
}
