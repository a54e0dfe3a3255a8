/*
 * Converts between bytes and Base64Url text as used in JWT segments. This is the standard Base64
 * alphabet with '-' and '_' in place of '+' and '/', and without '=' padding.
 */
using System;

namespace PackageAssistant.Api.Models.JWT
{
    public sealed class JwtBase64UrlEncoder : IBase64UrlEncoder
    {
        /// <summary>
        /// Converts a byte array into a Base64UrlEncoded string.
        /// </summary>
        /// <param name="input">Bytes to be encoded as Base64Url</param>
        /// <returns>Base64Url encoding of the bytes.</returns>
        /// <exception cref="ArgumentNullException">'input' is null.</exception>
        /// <exception cref="ArgumentOutOfRangeException">'input.Length' is 0.</exception>
        public string Encode(byte[] input)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (input.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(input));

            // Everything from the first '=' is dropped; for example, bytes FB FF encode to "+/8="
            // and come out as "-_8".
            return Convert.ToBase64String(input).Split('=')[0].Replace('+', '-').Replace('/', '_'); // Remove any trailing '='s
        }

        /// <summary>
        /// Converts a Base64UrlEncoded string into the equivalent byte[].
        /// </summary>
        /// <param name="input">string to convert to bytes.</param>
        /// <exception cref="ArgumentException">'input' is null or whitespace.</exception>
        public byte[] Decode(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                throw new ArgumentException(nameof(input));

            var output = input;
            output = output.Replace('-', '+'); // 62nd char of encoding
            output = output.Replace('_', '/'); // 63rd char of encoding
            // Padding is restored from the length mod 4, and a remainder of 1 cannot come from
            // whole bytes, so it is rejected. For example, "-_8" has length 3, becomes "+/8=" and
            // decodes back to FB FF.
            switch (output.Length % 4) // Pad with trailing '='s
            {
                case 0: break; // No pad chars in this case
                case 2: output += "=="; break; // Two pad chars
                case 3: output += "="; break; // One pad char
                default: throw new FormatException("Illegal base64url string.");
            }
            return Convert.FromBase64String(output); // Standard base64 decoder
        }
    }
}
