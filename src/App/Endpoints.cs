/*
 * Builds every server URL the app uses as strings, rooted in two hosts read from
 * AppSettings.Settings. Private properties compose API roots such as MarketHost + "/api/player",
 * and public properties and methods append resource paths and query strings to them. Nothing is
 * cached: each getter re-reads the configured host, so a changed setting shows up on the next
 * access. Most parameters are concatenated as given; only the recover-email and geo-activity
 * builders escape values.
 */
using System;

namespace App
{
	public static class Endpoints
	{
		//СЕРВЕР PACKAGE ASSISTANT
		private static String AppsApi { get { return MarketHost + "/api/apps"; } }

		private static String CompanyApi { get { return MarketHost + "/api/company"; } }
		private static String OAuthApi { get { return MarketHost + "/api/oauth2"; } }
		private static String PlayerApi { get { return MarketHost + "/api/player"; } }
		private static String ResourceApi { get { return MarketHost + "/api/resource"; } }
		private static String RetailApi { get { return MarketHost + "/api/retail"; } }
		private static String StatisticApi { get { return MarketHost + "/api/statistic"; } }
		private static String SupportApi { get { return MarketHost + "/api/support"; } }
		private static String TradeApi { get { return MarketHost + "/api/trade"; } }
		private static String UsersApi { get { return MarketHost + "/api/users"; } }

		//APPS PATHS
		private static String UpdateApi { get { return MarketHost + "/api/update"; } }

		private static String MobileApps { get { return AppsApi + "/mobileapps"; } }

		//COMPANIES PATHS
		public static String CompanyAttributes { get { return CompanyApi + "/attribute"; } }

		public static String CompanyLogo { get { return CompanyApi + "/logo"; } }

		//Player
		public static String PlayerFolderFilter(string companyId, string salesPointId, bool shared) { return $"{PlayerFolder}?companyId={companyId}&salesPointId={salesPointId}&shared={shared}"; }

		/// <summary>
		/// Used both on its own and as the base of PlayerFolderFilter.
		/// </summary>
		public static String PlayerFolder { get { return PlayerApi + "/folder"; } }
		/// <summary>
		/// Booleans are interpolated with bool.ToString, so shared=true yields "&amp;shared=True"
		/// with a capital T, as in PlayerFolderFilter.
		/// </summary>
		public static String PlayerMediaFilter(string companyId, string folderId, bool shared) { return $"{PlayerMedia}?companyId={companyId}&folderId={folderId}&shared={shared}"; }

		public static String PlayerMedia { get { return PlayerApi + "/media"; } }

		public static String PlayerStats { get { return PlayerApi + "/stats"; } }

		/// <summary>
		/// ResourceCompany is a property, so the order of declarations here has no effect on the
		/// result.
		/// </summary>
		public static String ResourceCompanyVideo(string videoId) { return ResourceCompany + "/video/" + videoId; }

		//Ресурс
		public static String ResourceCompany { get { return ResourceApi + "/company"; } }

		public static String ResourceSharedVideo(string videoId) { return ResourceShared + "/video/" + videoId; }

		public static String ResourceShared { get { return ResourceApi + "/shared"; } }

		//Retail
		private static String RetailMarket { get { return RetailApi + "/market"; } }

		/// <summary>
		/// Has no public getter of its own; it is reached through SalesPointsByCompany and
		/// RetailSalesPointAttributes.
		/// </summary>
		private static String RetailSalesPoints { get { return RetailApi + "/salesPoints"; } }

		public static String RetailBundles { get { return RetailApi + "/bundles"; } }

		//Statistics
		public static String StatisticEvents { get { return StatisticApi + "/events"; } }

		public static String StatisticErrors { get { return StatisticApi + "/errors"; } }

		public static String StatisticReports { get { return StatisticApi + "/reports"; } }

		public static String StatisticTransfer { get { return StatisticApi + "/transfer"; } }

		//Support
		public static String SupportTickets { get { return SupportApi + "/v1/acc/tickets"; } }

		//Trade
		public static String TradeOffer { get { return TradeApi + "/offer"; } }

		public static String TradeOfferPrefs { get { return TradeApi + "/offerPrefs"; } }

		public static String TradeCall { get { return TradeApi + "/call"; } }

		//Update
		private static String GooglePlayUpdate { get { return UpdateApi + "/googlePlay"; } }

		private static String ClientUpdate { get { return UpdateApi + "/client"; } }

		//Users
		public static String UserAttributes { get { return UsersApi + "/attributes"; } }

		//Основной домен PA
		public static String MarketHost { get { return AppSettings.Settings.MarketHost; } }

		/// <summary>
		/// Only DashboardGeoActivityUrl uses this host; every other URL in the class is built on
		/// MarketHost.
		/// </summary>
		public static String PackageAssistantHost { get { return AppSettings.Settings.PackageAssistantHost; } }

		/// <summary>
		/// Aliases return exactly the same string as the member they wrap, so either name can be
		/// used interchangeably.
		/// </summary>
		public static String CompanyRoot { get { return CompanyApi; } }

		public static String OAuthLogin { get { return OAuthApi + "/login"; } }

		public static String OAuthRefresh { get { return OAuthApi + "/refresh"; } }

		public static String PlayerStatsBase { get { return PlayerStats; } }

		public static String PlayerStatsBatch { get { return PlayerStats + "/batch"; } }

		public static String RetailSalesPointAttributes { get { return RetailSalesPoints + "/attributes"; } }

		public static String StatisticReportsRoot { get { return StatisticReports; } }

		public static String StatisticTransferReports { get { return StatisticTransfer + "/reports"; } }

		public static String StatisticEventsRoot { get { return StatisticEvents; } }

		public static String StatisticErrorsRoot { get { return StatisticErrors; } }

		/// <summary>
		/// The dashboard URLs already carry "?expanded=true", so any further parameter must be
		/// appended with '&amp;', not '?'.
		/// </summary>
		public static String DashboardGeneral { get { return MarketHost + "/dashboard/statistics/general?expanded=true"; } }

		public static String DashboardGeoActivity { get { return MarketHost + "/dashboard/statistics/geoActivity?expanded=true"; } }

		public static String TradeOfferPrefsBasic { get { return TradeOfferPrefs + "/basic"; } }

		public static String UsersRoot { get { return UsersApi; } }

		public static String UserAttributesRoot { get { return UserAttributes; } }

		public static String UsersResetPassword { get { return UsersApi + "/resetPassword"; } }

		public static String ChatUrl { get { return MarketHost + "/chat"; } }

		public static String DashboardLoanOrders { get { return MarketHost + "/dashboard/loan/orders?expanded=true"; } }

		//MOBILE APPS PATHS
		public static String MobileAppIconById(string iconId) { return MobileApps + "/download/icon/" + iconId; }

		/// <summary>
		/// The package name goes into the query as given; it is not escaped.
		/// </summary>
		public static String MobileAppIconByPackage(string packageName) { return MobileApps + "/download/icon?packageName=" + packageName; }

		//COMPANIES PATHS
		public static String CompanyAttributeById(string attributeId) { return CompanyAttributes + "?attributeId=" + attributeId; }

		//RETAIL
		public static String SalesPointsByCompany(string companyId) { return RetailSalesPoints + "?companyId=" + companyId; }

		public static String CompanyLogoById(string logoId) { return CompanyLogo + "/" + logoId; }

		public static String RetailBundleById(string bundleId) { return RetailBundles + "/" + bundleId; }

		//RETAIL MARKET
		public static string RetailMarketByCompany(string companyId) { return RetailMarket + "?companyId=" + companyId; }

		/// <summary>
		/// Reads RetailMarketItemId and ServerId from apk, so apk must not be null; for item "7"
		/// and server id "9" the result is RetailMarket + "/7/downloadApk/9".
		/// </summary>
		public static string RetailMarketApkDownload(ApkFileInfo apk) { return RetailMarket + "/" + apk.RetailMarketItemId + "/downloadApk/" + apk.ServerId; }

		/// <summary>
		/// The path keeps a slash before the query, giving
		/// ".../numberOfConnectedPhones/?companyId=A&amp;salesPointId=B".
		/// </summary>
		public static string SalesPointConnectedPhones(string companyId, string salesPointId) { return StatisticReports + "/salesPoint/numberOfConnectedPhones/" + "?companyId=" + companyId + "&salesPointId=" + salesPointId; }

		//STATISTICS
		public static String StatisticErrorScreenShot(string screenShotId) { return StatisticErrors + "/screenShot/" + screenShotId; }

		//SUPPORT
		public static String SupportTicketMessages(string ticketId) { return SupportTickets + "/" + ticketId + "/messages/resource"; }

		//TRADE

		public static string TradeOfferIcon(string iconId) { return TradeOffer + "/icon/" + iconId; }

		/// <summary>
		/// The status filter is fixed to ACCEPTED; only the retailer company id varies.
		/// </summary>
		public static String TradeCallAccepted(string retailerCompanyId) { return TradeCall + "?retailerCompanyId=" + retailerCompanyId + "&status=ACCEPTED"; }

		/// <summary>
		/// imei defaults to an empty string, so "&amp;imei=" is always present and ends empty when
		/// no imei is passed.
		/// </summary>
		public static String TradeCallRedirect(string callId, string salesPointId, string userId, string imei = "") { return TradeCall + "/redirect/" + callId + "?salesPointId=" + salesPointId + "&userId=" + userId + "&imei=" + imei; }

		/// <summary>
		/// Query order is localizationCode first, then packageName, the reverse of the parameter
		/// order.
		/// </summary>
		public static String MobileAppInfo(string packageName, string localizationCode) { return GooglePlayUpdate + "/getInfo?localizationCode=" + localizationCode + "&packageName=" + packageName; }

		//APPLICATIONS UPDATE URL
		public static String ClientUpdateInfo(string version, string lang) { return ClientUpdate + "?version=" + version + "&lang=" + lang; }

		//USERS PATHS
		public static String UsersRecoverEmail(string email) { return UsersApi + "/sendRecoverEmail?email=" + Uri.EscapeDataString(email); }

		/// <summary>
		/// Starts from PackageAssistantHost with companyId, salesPointId and userId unescaped and
		/// airAlarm as True/False. operatorCompanyId is added only when the array holds exactly one
		/// id; empty or longer arrays add nothing, and a null array throws on Length. comment,
		/// storeLatitude and storeLongitude are added only when not null or whitespace, each passed
		/// through Uri.EscapeDataString. For example, ids "1", "2", "3", one operator 5, airAlarm
		/// false and comment "a b" give
		/// ".../geoActivity.html?companyId=1&amp;salesPointId=2&amp;userId=3&amp;airAlarm=False&amp;operatorCompanyId=5&amp;comment=a%20b".
		/// </summary>
		public static String DashboardGeoActivityUrl(string companyId, string salesPointId, string userId, long[] operatorCompanyIds, bool airAlarm, string comment, string storeLatitude, string storeLongitude) { string url = $"{PackageAssistantHost}/geoActivity.html?companyId={companyId}&salesPointId={salesPointId}&userId={userId}&airAlarm={airAlarm}"; if (operatorCompanyIds.Length == 1) { url += $"&operatorCompanyId={operatorCompanyIds[0]}"; } if (!String.IsNullOrWhiteSpace(comment)) { url += $"&comment={Uri.EscapeDataString(comment)}"; } if (!String.IsNullOrWhiteSpace(storeLatitude)) { url += $"&storeLatitude={Uri.EscapeDataString(storeLatitude)}"; } if (!String.IsNullOrWhiteSpace(storeLongitude)) { url += $"&storeLongitude={Uri.EscapeDataString(storeLongitude)}"; } return url; }
	}
}
