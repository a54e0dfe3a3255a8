/*
 * Envelope around server replies: the payload sits under "data" and a status text under "status",
 * and the Successful, IsFound and IsCreated flags are worked out from that status. The paged
 * variant adds element and page counts for list payloads.
 */
using App;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PackageAssistant.Api.Models
{
    public class ApiEnumerableResponse<TEnumerable> : ApiResponse<TEnumerable>
        where TEnumerable : System.Collections.IEnumerable
    {
        [JsonProperty(PropertyName = "totalElements")]
        public int TotalElements { get; set; }
        [JsonProperty(PropertyName = "numberOfElements")]
        public int NumberOfElements { get; set; }
        [JsonProperty(PropertyName = "TotalPages")]
        public int TotalPages { get; set; }
    }

    public class ApiResponse<T>
    {
        #region private variables
        [JsonIgnore]
        private const string SuccessfulResult = "OK";
        [JsonIgnore]
        private const string FoundResult = "Found";
        [JsonIgnore]
        private const string SecondSuccessfulResult = "200";
        [JsonIgnore]
        private const string CreatedResult = "Created";
        #endregion

        #region public variables
        /// <summary>
        /// Exact, case-sensitive string compare: only "OK" or "200" count as success, so "ok",
        /// null, "Found" or "Created" all give false.
        /// </summary>
        public bool Successful { get { return StatusCode == SuccessfulResult || StatusCode == SecondSuccessfulResult; } }
        public bool IsFound { get { return StatusCode == FoundResult; } }
        public bool IsCreated { get { return StatusCode == CreatedResult; } }
        #endregion

        [JsonProperty(PropertyName = "data")]
        public T Data { get; set; }
        [JsonProperty(PropertyName = "status")]
        public string StatusCode { get; set; }

        /// <summary>
        /// Throws UnsuccessfulResponseException for any status Successful rejects, including
        /// "Found" and "Created".
        /// </summary>
        public void ThrowIfNotSuccessful()
        {
            if (!Successful)
                throw new UnsuccessfulResponseException();
        }
    }
}
