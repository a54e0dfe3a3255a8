/*
 * Claims read from the access token's payload; IsUserActive decides whether a refreshed pair is
 * accepted.
 */
using Newtonsoft.Json;
using PackageAssistant.Data.Enums;

namespace PackageAssistant.Api.Models.JWT
{
    public class JwtPayloadApiModel
    {
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("defaultPassword")]
        public bool UserHaveDefaultPassword { get; set; }
        [JsonProperty("userStatus")]
        public UserStatus UserStatus { get; set; }

        public bool IsUserActive()
        {
            // A missing userStatus claim leaves the enum's default value.
            return UserStatus.Equals(UserStatus.ACTIVE);
        }
    }
}
