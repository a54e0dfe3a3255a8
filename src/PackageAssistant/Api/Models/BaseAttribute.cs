/*
 * Shared attribute shape: an id, a value and its description under the key "attribute". A savable
 * variant records edits made through SetValue.
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{   
    public class BaseAttribute
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string value { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "attribute")]
        public AttributeInfoApiModel attributeInfo { get; set; }
    }

    public class BaseAttributeForSave : BaseAttribute
    {
        [JsonIgnore]
        public bool IsChanged { get; set; }

        /// <summary>
        /// Sets the value and marks IsChanged together; assigning value directly leaves IsChanged
        /// as it was.
        /// </summary>
        public void SetValue(string value)
        {
            this.value = value;
            IsChanged = true;
        }
    }
}
