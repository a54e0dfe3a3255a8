/*
 * Request body for the token refresh call; it carries only the refresh token, under the JSON key
 * "refreshToken".
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class RefreshTokenApiModel
    {
        [JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; }

        public RefreshTokenApiModel(string refreshToken)
        {
            RefreshToken = refreshToken;
        }
    }
}
