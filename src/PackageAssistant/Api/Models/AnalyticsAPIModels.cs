/*
 * Data shapes exchanged with the server for player statistics, client updates, marketing offers,
 * market app details, and player folders and media. Newtonsoft.Json reads and writes them as plain
 * property bags. The one type with behaviour, RetailerCallApiModel, turns a retailer call and its
 * nested offer into a MarketingOffer. It asks the service locator's marketing manager for the
 * currency text and AppPaths for the icon folder.
 */
using App;
using PackageAssistant.Api.Models.Market;
using System.Collections.Generic;

namespace PackageAssistant.Api.Models
{
    /// <summary>
    /// Statistics record built from public fields rather than properties; Newtonsoft.Json reads and
    /// writes public fields, so the JSON keys are the field names as written.
    /// </summary>
    public class PlayerStatsApiModel
    {
        public long companyId;
        public long salesPointId;
        public long userId;
        public long mediaId;
        public string programVersion;
        public string dateTime;
        public long duration;
        public bool forceClose;

        /// <summary>
        /// The empty constructor lets a deserializer create the object and fill the fields
        /// afterwards; the other constructor sets all eight fields in one call.
        /// </summary>
        public PlayerStatsApiModel() { }
        public PlayerStatsApiModel(long companyId, long salesPointId, long userId, long mediaId, string programVersion, string dateTime, long duration, bool forceClose)
        {
            this.companyId = companyId;
            this.salesPointId = salesPointId;
            this.userId = userId;
            this.mediaId = mediaId;
            this.programVersion = programVersion;
            this.dateTime = dateTime;
            this.duration = duration;
            this.forceClose = forceClose;
        }
    }

    /// <summary>
    /// With no JsonProperty names, the keys are the property names, which Newtonsoft.Json matches
    /// case-insensitively when reading.
    /// </summary>
    public class ClientUpdateApiModel
    {
        #region properties

        public string Version { get; set; }

        public string Url { get; set; }

        public bool Forced { get; set; }

        public long Crc { get; set; }

        #endregion //properties
    }

    public class OfferApiModel
    {
        /// <summary>
        /// With NullValueHandling.Ignore a JSON null is skipped on reading, so these strings keep
        /// their string.Empty default, and a null value is left out on writing.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string id { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string title { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string appLabel { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string iconName { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string redirectUrl { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string redirectUrlType { get; set; } = string.Empty;
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string partnerSiteUrl { get; set; } = string.Empty;
        /// <summary>
        /// A field with no initializer, so unlike the string properties above it stays null when
        /// the key is missing or null.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string specialOffer;
        /// <summary>
        /// Value types cannot be null, so here the attribute only means a JSON null is skipped and
        /// the number stays 0.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double reward { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long currencyId { get; set; }
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int paymentModelId { get; set; }
    }

    public class OfferPrefsApiModel
    {
        public List<NamedItem> currencies { get; set; }
    }

    public class RetailerCallApiModel
    {
        /// <summary>
        /// Copied to MarketingOffer.Uid, while the offer's own id becomes MarketingOffer.Id;
        /// uniqueKey becomes RetailerCallKey.
        /// </summary>
        public long id { get; set; }
        public string uniqueKey { get; set; }
        /// <summary>
        /// Must be set before ToMarketingOffer runs, since it reads the offer's id, title, reward,
        /// currency and icon name.
        /// </summary>
        public OfferApiModel offer { get; set; }
        /// <summary>
        /// Percent of the offer reward kept in MarketingOffer.Reward; the product starts from a
        /// double, so nothing is truncated: reward 7 with percent 15 gives 7 * 15 / 100 = 1.05. The
        /// icon path is the offer id plus the extension of iconName inside
        /// AppPaths.OfferIconsFolder, so id "42" with "logo.png" gives 42.png, and an iconName
        /// without an extension gives just 42; a null currency becomes an empty string.
        /// </summary>
        public long employeeRewardPercent { get; set; }

        // The assistant's part of the offer's reward, in the currency the offer prefs name.
        public MarketingOffer ToMarketingOffer() => new MarketingOffer
        {
            Id = offer.id,
            Uid = id,
            RetailerCallKey = uniqueKey,
            Title = offer.title,
            AppLabel = offer.appLabel,
            PartnerSiteUrl = offer.partnerSiteUrl,
            SpecialOffer = offer.specialOffer,
            Reward = offer.reward * employeeRewardPercent / 100,
            Currency = DI.ServiceLocator.MarketingManager.GetCurrencyById(offer.currencyId) ?? string.Empty,
            IconPath = System.IO.Path.Combine(AppPaths.OfferIconsFolder, offer.id + System.IO.Path.GetExtension(offer.iconName))
        };
    }

    /// <summary>
    /// Each property is bound to an explicit camelCase JSON key, and the keys are used exactly as
    /// spelled, for example "resentChanges".
    /// </summary>
    public class MarketAppInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "packageName")]
        public string PackageName { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "localizationInfoDto")]
        public MarketLocalizationInfoDto LocalizationInfoDto { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "uploadDate")]
        public string UploadDate { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "numDownloads")]
        public string NumDownloads { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "localizationCode")]
        public string LocalizationCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "title")]
        public string Title { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "descriptionShort")]
        public string DescriptionShort { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "resentChanges")]
        public string ResentChanges { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "developerName")]
        public string DeveloperName { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "developerEmail")]
        public string DeveloperEmail { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "developerWebsite")]
        public string DeveloperWebsite { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "developerAddress")]
        public string DeveloperAddress { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "versionCode")]
        public int VersionCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "versionString")]
        public string VersionString { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "filesSize")]
        public int FilesSize { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "offerType")]
        public int OfferType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "isApkBundle")]
        public bool IsApkBundle { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "lastUpdateRecordTime")]
        public int[] LastUpdateRecordTime { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "empty")]
        public bool Empty { get; set; }
    }

    /// <summary>
    /// Plain records with no JSON attributes, so their keys follow the property names.
    /// </summary>
    public class PlayerFolderApiModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long CompanyId { get; set; }
        public bool Shared { get; set; }
    }

    public class PlayerMediaApiModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public long FolderId { get; set; }
        public string ResourceAbacId { get; set; }
        public string Sha256 { get; set; }
    }
}
