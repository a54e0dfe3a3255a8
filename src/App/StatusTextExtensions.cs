/*
 * Converts raw values into app-facing forms for download, installation and device-data states. It
 * classifies download statuses, pulls an INSTALL code out of installer output and maps it to a
 * result, turns results into localized messages, and maps data and transfer kinds to glyph
 * strings. The methods are independent switches with no shared state beyond the localization
 * lookup behind Strings. ParseInstallResult and GetLocalizedMessage can be chained, going from
 * output to result to message.
 */
using System;
using System.Text.RegularExpressions;

using PackageAssistant.Data.Enums;

namespace App
{
    public static class StatusTextExtensions {
        /// <summary>
        /// Builds a fresh wrapper around the current dynamic localization object on every access,
        /// so each message lookup below resolves its key by member name at run time rather than at
        /// compile time.
        /// </summary>
        static dynamic Strings {
            get {
                return new Plugin.Localization.WrapLocalizationDynamicObject(Plugin.Localization.CrossLocalization.Current.Dynamic);
            }
        }

        /// <summary>
        /// Captures a run of word characters that starts with INSTALL. Since \w excludes brackets,
        /// colons and spaces, the captured code ends at the first such character.
        /// </summary>
        private const string InstallCodePattern = "(INSTALL\\w+)";

        /// <summary>
        /// Groups the three error outcomes with NotStarted, so callers can treat a download that
        /// never began the same as one that broke. Every other status gives false.
        /// </summary>
        public static bool IsFailedOrNotStarted(this ExtendedDownloadStatus status) {
            switch (status) {
                case ExtendedDownloadStatus.Failed:
                case ExtendedDownloadStatus.InternalError:
                case ExtendedDownloadStatus.TimeoutHasBeenReached:
                case ExtendedDownloadStatus.NotStarted:
                    return true;
                default:
                    return false;
            }
        }

        public static InstallationStatusResult ParseInstallResult(this string output) {
            // Null or empty output becomes an unknown error rather than an exception.
            if (string.IsNullOrEmpty(output)) return InstallationStatusResult.UnknownError;

            // Only the first match counts. For output such as "Failure [INSTALL_FAILED_OLDER_SDK:
            // ...]", group 1 is INSTALL_FAILED_OLDER_SDK, which gives OlderSDK. With no match the
            // group value is an empty string, which falls to the default case.
            var code = new Regex(InstallCodePattern, RegexOptions.Compiled | RegexOptions.IgnoreCase).Match(output).Groups[1].Value;

            // This comparison is exact and case-sensitive, unlike the regex, so only these nine
            // upper-case codes map to specific results. Any other captured code becomes
            // UnknownError.
            switch (code) {
                case "INSTALL_FAILED_INSUFFICIENT_STORAGE":
                    return InstallationStatusResult.NotEnoughSpace;
                case "INSTALL_FAILED_INTERNAL_ERROR":
                    return InstallationStatusResult.InternalError;
                case "INSTALL_FAILED_USER_RESTRICTED":
                    return InstallationStatusResult.RestrictedByUser;
                case "INSTALL_PARSE_FAILED_UNEXPECTED_EXCEPTION":
                    return InstallationStatusResult.CorruptedApk;
                case "INSTALL_FAILED_VERSION_DOWNGRADE":
                    return InstallationStatusResult.VersionDowngrade;
                case "INSTALL_FAILED_VERIFICATION_FAILURE":
                    return InstallationStatusResult.VerificationFailure;
                case "INSTALL_FAILED_OLDER_SDK":
                    return InstallationStatusResult.OlderSDK;
                case "INSTALL_FAILED_NO_MATCHING_ABIS":
                    return InstallationStatusResult.NoMatchingAbis;
                case "INSTALL_FAILED_ALREADY_EXISTS":
                    return InstallationStatusResult.AppAlreadyExists;
                default:
                    return InstallationStatusResult.UnknownError;
            }
        }

        /// <summary>
        /// Maps each result to a localization key. ParseInstallResult never yields
        /// NotSupportedError, OperationCanceled, CantGetCertificate, ServerRestricted or
        /// SocketError, so those cases serve results obtained some other way. Any unlisted value
        /// gets the UnknownError text.
        /// </summary>
        public static string GetLocalizedMessage(this InstallationStatusResult result) {
            switch (result) {
                case InstallationStatusResult.NotEnoughSpace:
                    return Strings.NotEnoughMemoryOnTheDevice;
                // NotSupportedError and NoMatchingAbis share one message.
                case InstallationStatusResult.NotSupportedError:
                    return Strings.AdbFailureNotSupportedArchitecture;
                case InstallationStatusResult.NoMatchingAbis:
                    return Strings.AdbFailureNotSupportedArchitecture;
                case InstallationStatusResult.InternalError:
                    return Strings.InternalError;
                case InstallationStatusResult.RestrictedByUser:
                    return Strings.RestrictedByUser;
                case InstallationStatusResult.CorruptedApk:
                    return Strings.CorruptedApkFile;
                case InstallationStatusResult.VersionDowngrade:
                    return Strings.AppWithNewerVersionAlreadyExists;
                case InstallationStatusResult.VerificationFailure:
                    return Strings.VerificationFailure;
                case InstallationStatusResult.OlderSDK:
                    return Strings.UnsupportedSDKLevel;
                case InstallationStatusResult.OperationCanceled:
                    return Strings.CanceledByUser;
                case InstallationStatusResult.CantGetCertificate:
                    return Strings.WithoutCertificate;
                case InstallationStatusResult.ServerRestricted:
                    return Strings.AppBlockedForInstallationByAdministrator;
                case InstallationStatusResult.SocketError:
                    return Strings.ThirdPartyProgramBrokeConnectionWithPhone;
                case InstallationStatusResult.AppAlreadyExists:
                    return Strings.AppAlreadyExists;
                default:
                    return Strings.UnknownError;
            }
        }

        /// <summary>
        /// Returns a single-glyph string for the given data kind. Preparing and Completion share
        /// the same glyph, and kinds without a case, such as None, get an empty string.
        /// </summary>
        public static string GetDeviceDataIcon(this DeviceDataType dataType) {
            switch (dataType) {
                case DeviceDataType.Preparing:
                    return "\uf085";
                case DeviceDataType.Contacts:
                    return "\uf2b9";
                case DeviceDataType.CallHistory:
                    return "\uf098";
                case DeviceDataType.SMS:
                    return "\uf0e0";
                case DeviceDataType.Video:
                    return "\uf03d";
                case DeviceDataType.Audio:
                    return "\uf028";
                case DeviceDataType.Photo:
                    return "\uf030";
                case DeviceDataType.Applications:
                    return "\uf10b";
                case DeviceDataType.ViberWhatsApp:
                    return "\uf232";
                case DeviceDataType.Completion:
                    return "\uf085";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// All four in-progress states share one glyph, so only Ready and Failed look different.
        /// Unlisted messages give an empty string.
        /// </summary>
        public static string GetTransferIcon(this TransferDataMessage message) {
            switch (message) {
                case TransferDataMessage.InProcess:
                    return "\uf1db";
                case TransferDataMessage.Downloading:
                    return "\uf1db";
                case TransferDataMessage.Uploading:
                    return "\uf1db";
                case TransferDataMessage.Pending:
                    return "\uf1db";
                case TransferDataMessage.Ready:
                    return "\uf05d";
                case TransferDataMessage.Failed:
                    return "\uf05c";
                default:
                    return string.Empty;
            }
        }

        #region INTERNAL

        /// <summary>
        /// Format "G" yields the member name, a comma-separated list for combined flags, or the
        /// number when no name matches.
        /// </summary>
        internal static string GetEnumName(this Enum value) {
            return value.ToString("G");
        }

        /// <summary>
        /// Only Internal and External map across; any other transfer type becomes StorageType.None.
        /// </summary>
        internal static StorageType ToStorageType(this StorageTransferType transferType) {
            switch (transferType) {
                case StorageTransferType.Internal:
                    return StorageType.Internal;
                case StorageTransferType.External:
                    return StorageType.External;
                default:
                    return StorageType.None;
            }
        }

        /// <summary>
        /// Matches exact, case-sensitive names, and null or unrecognised strings give None.
        /// Preparing, ViberWhatsApp and Completion can never be produced here.
        /// </summary>
        internal static DeviceDataType ParseDeviceDataType(this string value) {
            switch (value) {
                case "SMS":
                    return DeviceDataType.SMS;
                case "CallHistory":
                    return DeviceDataType.CallHistory;
                case "Contacts":
                    return DeviceDataType.Contacts;
                case "Photo":
                    return DeviceDataType.Photo;
                case "Video":
                    return DeviceDataType.Video;
                case "Audio":
                    return DeviceDataType.Audio;
                case "Applications":
                    return DeviceDataType.Applications;
                default:
                    return DeviceDataType.None;
            }
        }

        /// <summary>
        /// Matches the two literal names exactly and case-sensitively. Anything else, null
        /// included, gives NONE.
        /// </summary>
        internal static RedirectUrlType ParseRedirectUrlType(this string value) {
            switch (value) {
                case "ADMITAD":
                    return RedirectUrlType.ADMITAD;
                case "GOOGLE_PLAY":
                    return RedirectUrlType.GOOGLE_PLAY;
                default:
                    return RedirectUrlType.NONE;
            }
        }

        #endregion
    }
}
