/*
 * Holds one token reply from the server and judges expiry by the local clock, not by claims inside
 * the tokens. Each token expires a fixed lifetime after Issued. The constructor sets Issued to the
 * local time, so a reply deserialized without an Issued value is timed from that moment.
 * getJwtPayloadData decodes the access token's middle segment into claims.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App;
using PackageAssistant.Api.Models.JWT;
using PackageAssistant.DI.Interfaces;
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models
{
    public class TokenResponse
    {
        /// <summary>
        /// Lifetimes in milliseconds: 1.2096E+09 ms is 1,209,600 s, or 14 days, and 1.2E+06 ms is
        /// 1,200 s, or 20 minutes.
        /// </summary>
        private const double RefreshTokenLiveTimeMiliseconds = 1.2096E+09;
        private const double AccessTokenLiveTimeMiliseconds = 1.2E+06;

        public DateTime Issued { get; set; }

        /// <summary>
        /// A null email is left out when written and a JSON null is skipped when read, so the
        /// constructor's empty string remains.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UserEmail { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "accessToken")]
        public string AccessToken { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "refreshToken")]
        public string RefreshToken { get; set; }

        [Newtonsoft.Json.JsonProperty(PropertyName = "tokenType")]
        public string TokenType { get; set; }

        public TokenResponse()
        {
            Issued = DateTime.Now;
            UserEmail = string.Empty;
        }

        public bool AccessTokenIsExpired()
        {
            // A missing access token counts as expired, which sends callers on to a refresh.
            if (string.IsNullOrEmpty(AccessToken)) return true;

            return AccessTokenExpired() <= DateTime.Now;
        }

        public bool RefreshTokenIsExpired()
        {
            if (string.IsNullOrEmpty(RefreshToken)) return true;

            return RefreshTokenExpired() <= DateTime.Now;
        }

        public DateTime AccessTokenExpired()
        {
            return Issued.AddMilliseconds(AccessTokenLiveTimeMiliseconds);
        }

        public DateTime RefreshTokenExpired()
        {
            return Issued.AddMilliseconds(RefreshTokenLiveTimeMiliseconds);
        }

        public JwtPayloadApiModel getJwtPayloadData(ILoggingManager loggingManager = null)
        {
            try
            {
                var payload = new JwtParts(AccessToken).Payload;
                var decoder = new JwtBase64UrlEncoder();

                var decoded = decoder.Decode(payload);
                var payloadDecoded = Encoding.UTF8.GetString(decoded);

                return JsonConvert.DeserializeObject<JwtPayloadApiModel>(payloadDecoded);
            }
            catch (Exception e)
            {
                // Any failure, such as a null or non-three-part token or bad Base64 or JSON, is
                // logged with only the token's length and ends in null; nothing is logged when no
                // loggingManager is passed.
                var exception = new ExceptionDetails(e,
                    new Dictionary<string, object> { { "AccessToken length: ", AccessToken?.Length } },
                    "getJwtPayloadData");
                loggingManager?.WriteLocal(exception, inTask: true, maxSecondsWork: 15);
                return null;
            }
        }
    }
}
