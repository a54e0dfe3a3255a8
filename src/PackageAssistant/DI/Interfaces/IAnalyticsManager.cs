/*
 * Declares the analytics contract: reports for APK installs, data transfers, operator app installs
 * and plain events, error tracking with an optional stack trace and screenshot, and a call to
 * resend cached items. The senders return a bool, and some also have Task-returning async forms.
 */
using App;
using PackageAssistant.Api.Models;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface IAnalyticsManager
    {
        bool SendAnalyticsItem(AndroidDevice device, Apk apk, ApkFileInfo apkFile, string duration, string mEvent, string installStatus);
        bool SendAnalyticsTransferItem(AndroidDevice device, string duration, string mEvent, string transferStatus);
        bool SendGoogleOperatorAppInstallInfoItem(AndroidDevice device, Apk apk);
        /// <summary>
        /// description defaults to null, so an event can be sent with only its type.
        /// </summary>
        bool SendEventItem(AnalyticsEventTypeApiModel analyticsEventType, string description = null);
        Task<bool> SendEventItemAsync(AnalyticsEventTypeApiModel analyticsEventType, string description = null);
        bool TrackPAServerError(string errorType, string errorStackTrace = null, string screenshotPath = null);
        /// <summary>
        /// The optional parameters here run screenshotPath then errorStackTrace, the reverse of
        /// TrackPAServerError, so positional arguments do not carry over between the two.
        /// </summary>
        Task<bool> TrackPAServerErrorAsync(string errorType, string screenshotPath = null, string errorStackTrace = null);
        Task TrySendCachedAnalyticsAsync();
        void SetRequested(InstallApksViewModel installApksViewModel, Apk apk);
    }
}
