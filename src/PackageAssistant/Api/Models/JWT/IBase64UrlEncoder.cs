/*
 * Declares Base64Url conversion from a byte array to a string and back.
 */
using System.Security.Claims;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace PackageAssistant.Api.Models.JWT
{
    public interface IBase64UrlEncoder
    {
        string Encode(byte[] input);
        byte[] Decode(string input);
    }
}
