/*
 * Signals a token that is not exactly three dot-separated parts; ArgumentException handlers also
 * catch it.
 */
using System;

namespace PackageAssistant.Api.Models.JWT
{
    public class InvalidTokenPartsException : ArgumentOutOfRangeException
    {
        public InvalidTokenPartsException(string paramName)
            : base(paramName, "Token must consist of 3 delimited by dot parts.")
        {
        }
    }
}
