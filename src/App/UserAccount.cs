/*
 * Holds a user's profile and settings and round-trips them through Newtonsoft.Json. Every property
 * starts with a non-null default. NullValueHandling.Ignore keeps nulls out of written JSON and
 * skips JSON nulls when reading, so the defaults survive missing or null values.
 */
using Newtonsoft.Json;
using PackageAssistant.Data.Enums;
using System;

namespace App
{
    public class UserAccount
    {
        #region properties

        /// <summary>
        /// The JsonProperty attribute lets Newtonsoft.Json assign this private setter during
        /// deserialization; other code sets it only through the full constructor.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ServerId { get; private set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SalesPointId { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Login { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string UserName { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CompanyName { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Role { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to BLOCKED, so an account created without a status is not active.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public UserStatus Status { get; set; } = UserStatus.BLOCKED;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CityName { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SalesPointName { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string CountryName { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long[] OperatorIds { get; set; } = Array.Empty<long>();

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StoreLatitude { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string StoreLongitude { get; set; } = string.Empty;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public TimeSpan MinuteOfSilenceTime { get; set; } = TimeSpan.Zero;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PackageAssistant.Api.Models.NamedItem[] Operators { get; set; } = Array.Empty<PackageAssistant.Api.Models.NamedItem>();

        /// <summary>
        /// Stays true when the key is absent from the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool IsLocalFiltersApply { get; set; } = true;
        #endregion properties

        #region constructors

        public UserAccount()
        { }

        /// <summary>
        /// Sets only the listed values; every other property keeps its default.
        /// </summary>
        public UserAccount(string serverId, string userName, string email, string login, string companyName, string role, UserStatus status)
        {
            ServerId = serverId;
            UserName = userName;
            Email = email;
            Login = login;
            CompanyName = companyName;
            Role = role;
            Status = status;
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// True only for UserStatus.ACTIVE.
        /// </summary>
        public bool IsActive() => Status.Equals(UserStatus.ACTIVE);

        /// <summary>
        /// Uses Email as the display text, which is empty until it is set.
        /// </summary>
        public override string ToString() => Email;
        #endregion methods
    }
}
