/*
 * Splits a compact JWT into header, payload and signature strings and requires exactly three
 * dot-separated pieces; the getters index Parts through JwtPartsIndex.
 */
using System;

namespace PackageAssistant.Api.Models.JWT
{
    public class JwtParts
    {
        private enum JwtPartsIndex
        {
            Header = 0,
            Payload = 1,
            Signature = 2,
        }

        public string[] Parts { get; }
        public string Header { get { return Parts[(int)JwtPartsIndex.Header]; } }
        public string Payload { get { return Parts[(int)JwtPartsIndex.Payload]; } }
        public string Signature { get { return Parts[(int)JwtPartsIndex.Signature]; } }

        public JwtParts(string token)
        {
            if (string.IsNullOrWhiteSpace(token))
            {
                throw new ArgumentException(nameof(token));
            }

            // Empty pieces are accepted, so "a..c" passes with an empty payload, which the
            // Base64Url decoder later rejects.
            var parts = token.Split(new char[] { '.' });
            if (parts.Length != 3)
            {
                throw new InvalidTokenPartsException(nameof(token));
            }

            Parts = parts;
        }

        public JwtParts(string[] parts)
        {
            if (parts == null)
            {
                throw new ArgumentNullException(nameof(parts));
            }

            if (parts.Length != 3)
            {
                throw new InvalidTokenPartsException(nameof(parts));
            }

            // The array is kept as given, without copying it or checking its elements for null.
            Parts = parts;
        }
    }
}
