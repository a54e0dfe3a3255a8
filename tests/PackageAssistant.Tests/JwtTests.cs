using System;
using System.Text;
using Newtonsoft.Json;
using PackageAssistant.Api.Models.JWT;
using PackageAssistant.Data.Enums;
using Xunit;

namespace PackageAssistant.Tests
{
    public class JwtTests
    {
        private readonly JwtBase64UrlEncoder _encoder = new JwtBase64UrlEncoder();

        [Fact]
        public void PayloadOfACompactTokenDecodesToItsClaims()
        {
            string payload = _encoder.Encode(Encoding.UTF8.GetBytes("{\"email\":\"a@b.c\",\"defaultPassword\":true,\"userStatus\":\"ACTIVE\"}"));
            var parts = new JwtParts("e30." + payload + ".sig");

            var claims = JsonConvert.DeserializeObject<JwtPayloadApiModel>(Encoding.UTF8.GetString(_encoder.Decode(parts.Payload)));

            Assert.Equal("a@b.c", claims.Email);
            Assert.True(claims.UserHaveDefaultPassword);
            Assert.True(claims.IsUserActive());
        }

        [Fact]
        public void Base64UrlRoundTripsWithoutPaddingAndRejectsImpossibleLengths()
        {
            byte[] bytes = { 0xFB, 0xFF };
            Assert.Equal("-_8", _encoder.Encode(bytes));
            Assert.Equal(bytes, _encoder.Decode("-_8"));
            Assert.Throws<FormatException>(() => _encoder.Decode("abcde"));
        }

        [Fact]
        public void TokenWithoutThreePiecesIsRefused()
        {
            Assert.Throws<InvalidTokenPartsException>(() => new JwtParts("a.b"));
            Assert.Throws<ArgumentException>(() => new JwtParts(" "));
        }
    }
}
