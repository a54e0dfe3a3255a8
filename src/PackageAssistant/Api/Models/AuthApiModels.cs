/*
 * Request bodies for login and password change; the login fields go out under the keys "username"
 * and "password".
 */
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class ChangePasswordApiModel
    {
        public string email { get; set; }
        public string newPassword { get; set; }
    }

    public class LoginCredentialsApiModel
    {
        [JsonProperty(PropertyName = "username")]
        public string UsernameOrEmail { get; set; }
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }
}
