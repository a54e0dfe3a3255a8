using System.IO;
using PackageAssistant.Api.Models;

namespace App
{
    /// <summary>
    /// Addresses and paths the back-office client builds from the endpoints and the data folders.
    /// </summary>
    internal static class Settings
    {
        public static string CompanyImageFilePath => Path.Combine(AppPaths.RootFolder, "CompanyLogo", "logo.png");

        public static string CloudGetBundlesURL(string companyId) => Endpoints.RetailBundles + "?companyId=" + companyId;

        public static string CloudPlayerMediaUrl(PlayerMediaApiModel media, bool shared)
            => shared ? Endpoints.ResourceSharedVideo(media.ResourceAbacId) : Endpoints.ResourceCompanyVideo(media.ResourceAbacId);
    }
}
