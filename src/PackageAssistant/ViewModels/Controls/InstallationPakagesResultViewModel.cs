/*
 * Presents the outcome of an install batch in a popup. InstalledPackageResults holds one entry per
 * package with its status. Each category property filters that list by one
 * InstallationStatusResult value and returns the matching Apk objects as a new read-only list.
 * Each category has a paired Visible flag that is true when the category has at least one entry,
 * and ErrorsPanelVisible combines four of those categories. InstalledPackageResult builds each
 * entry either from a status given directly or from a backup info object whose error type is
 * mapped to a status. Nothing is cached, so every read filters the current list again.
 */
using MVVMBase;
using PackageAssistant.Data.Enums;
using PackageAssistant.ViewModels.Base;
using SharpAdbClient;
using System.Collections.Generic;
using System.Linq;
using App;

namespace PackageAssistant.ViewModels.Controls
{
    public class InstallationPakagesResultViewModel : BasePopupViewModel
    {
        /// <summary>
        /// Starts with an empty list so the filtering getters can run before any results are
        /// assigned.
        /// </summary>
        public InstallationPakagesResultViewModel()
        {
            InstalledPackageResults = new List<InstalledPackageResult>();
        }

        [DependsOnProperty(nameof(SuccessfulyInstalledApks))]
        public bool SuccessfulyInstalledApksVisible
        {
            get
            {
                return SuccessfulyInstalledApks.Any();
            }
        }

        /// <summary>
        /// Source for every category and visibility property below; those properties hold no state
        /// of their own.
        /// </summary>
        public List<InstalledPackageResult> InstalledPackageResults
        {
            get
            {
                return GetValue<List<InstalledPackageResult>>();
            }
            set
            {
                SetValue(value);
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> SuccessfulyInstalledApks
        {
            get
            {
                // Entries built from a LocalApkFileInfo carry a null Apk, and the Select keeps
                // that null, so each category list can contain null elements.
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.Successful)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Checks only the NotSupportedError, RestrictedByUser, UnknownError and OperationCanceled
        /// categories. The verification, certificate, socket and downgrade categories have their
        /// own flags and do not affect this panel.
        /// </summary>
        [DependsOnProperty(nameof(NotSupportedErrorApks), nameof(UnknownErrorErrorApks), nameof(RestrictedApks), nameof(CanceledApks))]
        public bool ErrorsPanelVisible
        {
            get
            {
                return NotSupportedErrorApks.Any() || RestrictedApks.Any() || UnknownErrorErrorApks.Any() || CanceledApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> CanceledApks
        {
            get
            {
                // Packages whose install was stopped through cancellation end up here with status
                // OperationCanceled.
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.OperationCanceled)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(CanceledApks))]
        public bool CanceledApksVisible
        {
            get
            {
                return CanceledApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> NotSupportedErrorApks
        {
            get
            {
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.NotSupportedError)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(NotSupportedErrorApks))]
        public bool NotSupportedErrorApksVisible
        {
            get
            {
                return NotSupportedErrorApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> RestrictedApks
        {
            get
            {
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.RestrictedByUser)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(RestrictedApks))]
        public bool RestrictedApksVisible
        {
            get
            {
                return RestrictedApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> VerificationFailureApks
        {
            get
            {
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.VerificationFailure)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(VerificationFailureApks))]
        public bool VerificationFailureApksVisible
        {
            get
            {
                return VerificationFailureApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> WithoutCertificateApks
        {
            get
            {
                // Receives every entry built from a backup info whose error type is
                // GetCertificateFailed, as well as entries given CantGetCertificate directly.
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.CantGetCertificate)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(WithoutCertificateApks))]
        public bool WithoutCertificateApksVisible
        {
            get
            {
                return WithoutCertificateApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> SocketErrorApks
        {
            get
            {
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.SocketError)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(SocketErrorApks))]
        public bool SocketErrorApksVisible
        {
            get
            {
                return SocketErrorApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> VersionDowngradeApks
        {
            get
            {
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.VersionDowngrade)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(VersionDowngradeApks))]
        public bool VersionDowngradeApksVisible
        {
            get
            {
                return VersionDowngradeApks.Any();
            }
        }

        [DependsOnProperty(nameof(InstalledPackageResults))]
        public IReadOnlyCollection<Apk> UnknownErrorErrorApks
        {
            get
            {
                // Also receives entries built from a null backup info or from one whose error type
                // is neither NoErrors nor GetCertificateFailed.
                return InstalledPackageResults.Where(installedPackageResult => installedPackageResult.InstallationResult == InstallationStatusResult.UnknownError)
                    .Select(installedPackageResult => installedPackageResult.Apk).ToList().AsReadOnly();
            }
        }

        [DependsOnProperty(nameof(UnknownErrorErrorApks))]
        public bool UnknownErrorErrorApksVisible
        {
            get
            {
                return UnknownErrorErrorApks.Any();
            }
        }
    }

    /// <summary>
    /// One package outcome whose status is fixed at construction. Each constructor sets one of Apk
    /// and ApkFileInfo from its argument and leaves the other null.
    /// </summary>
    public class InstalledPackageResult
    {
        public Apk Apk { get; }

        public InstallationStatusResult InstallationResult { get; }

        public LocalApkFileInfo ApkFileInfo { get; }

        /// <summary>
        /// Maps a backup info to a status. A null info gives UnknownError, NoErrors gives
        /// Successful, GetCertificateFailed gives CantGetCertificate, and any other error type
        /// gives UnknownError. It reads no instance state, so the constructors can call it before
        /// InstallationResult is assigned.
        /// </summary>
        public InstallationStatusResult GetInstallationStatusResult(IBackupableApkInfo backupableApkInfo)
        {
            if(backupableApkInfo != null)
            {
                switch (backupableApkInfo.ErrorType)
                {
                    case BackupableApkFileErrorType.NoErrors:
                        return InstallationStatusResult.Successful;
                    case BackupableApkFileErrorType.GetCertificateFailed:
                        return InstallationStatusResult.CantGetCertificate;
                    default:
                        return InstallationStatusResult.UnknownError;
                }
            }
            else
            {
                return InstallationStatusResult.UnknownError;
            }
        }

        /// <summary>
        /// Keeps the given status as it is; ApkFileInfo stays null.
        /// </summary>
        public InstalledPackageResult(Apk apk, InstallationStatusResult apkInstallationStatus)
        {
            Apk = apk;
            ApkFileInfo = null;
            InstallationResult = apkInstallationStatus;
        }

        /// <summary>
        /// Derives the status from the backup info through GetInstallationStatusResult; ApkFileInfo
        /// stays null.
        /// </summary>
        public InstalledPackageResult(Apk apk, IBackupableApkInfo backupableApkInfo)
        {
            Apk = apk;
            ApkFileInfo = null;
            InstallationResult = GetInstallationStatusResult(backupableApkInfo);
        }

        /// <summary>
        /// Apk is null for this entry, so it appears as a null element in whichever category list
        /// its derived status selects.
        /// </summary>
        public InstalledPackageResult(LocalApkFileInfo apkFileInfo, IBackupableApkInfo backupableApkInfo)
        {
            Apk = null;
            ApkFileInfo = apkFileInfo;
            InstallationResult = GetInstallationStatusResult(backupableApkInfo);
        }

        /// <summary>
        /// Takes the status as given, and as with the other file-based constructor, Apk is left
        /// null.
        /// </summary>
        public InstalledPackageResult(LocalApkFileInfo apkFileInfo, InstallationStatusResult apkInstallationStatus)
        {
            Apk = null;
            ApkFileInfo = apkFileInfo;
            InstallationResult = apkInstallationStatus;
        }
    }
}
