/*
 * Holds nTYPE, nSSID and nPASS as JSON-serializable properties, with WiFiType.Open and empty
 * strings as defaults.
 */
using Newtonsoft.Json;
using PackageAssistant.Data.Enums;
using System;

namespace App
{
    public class WiFiCredentials : ICloneable
    {
        #region properties

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public WiFiType nTYPE { get; set; } = WiFiType.Open;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string nSSID { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string nPASS { get; set; } = string.Empty;

        #endregion properties

        #region ctors

        public WiFiCredentials()
        {
        }

        #endregion ctors

        #region methods

        /// <summary>
        /// Builds a new instance with the same three values; strings are immutable, so the copy is
        /// independent of the original.
        /// </summary>
        public object Clone() => new WiFiCredentials { nTYPE = nTYPE, nSSID = nSSID, nPASS = nPASS };

        /// <returns>True if empty, false - not empty</returns>
        internal bool IsSsidEmpty() => string.IsNullOrEmpty(nSSID);

        #endregion methods
    }
}
