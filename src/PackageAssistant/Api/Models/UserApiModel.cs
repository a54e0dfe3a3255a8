/*
 * User record as exchanged with the server. The role is carried in userType, and the status, under
 * the key "status", in the UserStatus enum.
 */
using Newtonsoft.Json;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;


namespace PackageAssistant.Api.Models
{
    public class UserApiModel
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string login { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string email { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string companyId { get; set; } = string.Empty;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string companyName { get; set; } = string.Empty;
        [JsonProperty("role")]
        public string userType { get; set; }
        /// <summary>
        /// No NullValueHandling here, so a JSON null replaces the empty default with null.
        /// </summary>
        public string phoneNumber { get; set; } = string.Empty;
        /// <summary>
        /// Newtonsoft.Json reads an enum from its number or its name text and, without a converter,
        /// writes it as a number.
        /// </summary>
        [JsonProperty("status")]
        public UserStatus userStatus { get; set; }
        public UserAttribute[] attributes { get; set; }
        public NamedItem[] operators { get; set; }
    }

    public class UserAttribute : BaseAttributeForSave { }
}
