/*
 * Company record as exchanged with the server, whose attributes can be copied onto a sales point.
 * The manager contact fields are bound to the shorter keys "phoneNumber", "email" and "skype".
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class CompanyApiModel
    {
        /// <summary>
        /// JSON nulls are skipped on reading, so these strings keep string.Empty.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string country { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string city { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string manager { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "phoneNumber")]
        public string managerPhoneNumber { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "email")]
        public string managerEmail { get; set; } = string.Empty;
        [JsonProperty(PropertyName = "skype")]
        public string managerSkype { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string creatorId { get; set; } = string.Empty;
        public string[] types { get; set; }
        public CompanyAttribute[] attributes { get; set; }
    }

    public class CompanyAttribute : BaseAttribute
    {
        /// <summary>
        /// Copies id and value and shares the same attributeInfo object; IsChanged starts false
        /// because the initializer sets value directly instead of calling SetValue.
        /// </summary>
        public SalesPointAttribute ToSalesPointAttribute() => new SalesPointAttribute { id = this.id, attributeInfo = this.attributeInfo, value = this.value};
    }
}
