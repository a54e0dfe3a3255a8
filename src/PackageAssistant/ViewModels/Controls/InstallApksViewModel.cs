/*
 * Tracks one APK install run for the view: the done and total counts, the percentage, the package
 * being installed and the packages already finished, plus a cancellation source for the run.
 * Progress arrives either as a count (SetAlreadyInstalledByCount,
 * AddOneForAlreadyInstalledByCount) or as a percentage through Report, the IBackupProgressReceiver
 * callback. Each path derives the other figure from AllForInstallCount. StartInstall and Report
 * move the shortcut on display into InstalledApplications before replacing it. Setting
 * InstallIsRunning to false ends a run: it swaps in a fresh cancellation source and resets all
 * progress fields, so the token for each new run must be fetched again through
 * GetCancellationToken.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using MVVMBase.Commands;
using SharpAdbClient;
using MVVMBase;
using App;

namespace PackageAssistant.ViewModels.Controls
{
    public class InstallApksViewModel : PackageAssistantBaseViewModel, IBackupProgressReceiver
    {
        /// <summary>
        /// Replaced by a new source each time InstallIsRunning is set to false, and a token from
        /// GetCancellationToken belongs to whichever source was current when it was fetched.
        /// </summary>
        private CancellationTokenSource _installCancellationTokenSource;
        private readonly DI.Interfaces.IApkManager _apkManager;

        /// <summary>
        /// Captures the current source before awaiting the dialog. It cancels only if the user
        /// confirms and that source is still the current one, so a confirmation that outlasts its
        /// run does not cancel the next run.
        /// </summary>
        private async void CancellInstall(object args)
        {
            var installCancellationTokenSource = _installCancellationTokenSource;
            if ((await ConfirmationDialogs.ConfirmCancelProcess()).YesButtonWasClicked && installCancellationTokenSource == _installCancellationTokenSource)
                _installCancellationTokenSource.Cancel();
        }

        public InstallApksViewModel()
        {
            _installCancellationTokenSource = new CancellationTokenSource();
            _apkManager = DI.ServiceLocator.ApkManager;
            AlreadyInstalledCount = 0;
            // Starts at 1, the same value the reset in InstallIsRunning restores, and both
            // percentage formulas divide by it.
            AllForInstallCount = 1;
            CancellInstallCommand = new MvvmCommand(CancellInstall);
            IsNeedToConfirmBackupMessageVisible = false;
            // An empty label marks that no package is on display yet; StartInstall and Report do
            // not add such a shortcut to InstalledApplications.
            CurrentApkForInstall = new AppShortcut(string.Empty, AppConfig.DefaultApkIconPath);
            InstalledApplications = new ObservableCollection<AppShortcut>();
        }

        public bool InstallIsRunning
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
                // Only a change to false resets the run state; setting true just stores the value.
                if (!value)
                {
                    _installCancellationTokenSource.Dispose();
                    _installCancellationTokenSource = new CancellationTokenSource();
                    AlreadyInstalledCount = 0;
                    AllForInstallCount = 1;
                    CurrentApkForInstall = new AppShortcut(string.Empty, AppConfig.DefaultApkIconPath);
                    // Cleared through RunOnUiThread, like the additions to this collection in
                    // StartInstall and Report.
                    RunOnUiThread(() => InstalledApplications.Clear());
                }
            }
        }

        public int AlreadyInstalledCount
        {
            get; set;
        }

        [DependsOnProperty(nameof(ProcessInfoString))]
        public int AlreadyInstalledPersantage
        {
            get; set;
        }

        [DependsOnProperty(nameof(ProcessInfoString))]
        public int AllForInstallCount
        {
            get; set;
        }

        public string ProcessInfoString
        {
            get
            {
                // With 3 of 6 done and 50 percent set, this reads as 50% 3, the localized From
                // word, then 6.
                return $"{AlreadyInstalledPersantage}% {AlreadyInstalledCount} {Localization.From} {AllForInstallCount}";
            }
        }

        public bool IsNeedToConfirmBackupMessageVisible
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public AppShortcut CurrentApkForInstall
        {
            get
            {
                return GetValue<AppShortcut>();
            }
            set
            {
                SetValue(value);
            }
        }

        public ObservableCollection<AppShortcut> InstalledApplications { get; set; }

        public InstallationTimeCounterViewModel InstallationTimeCounterViewModel { get; } = new InstallationTimeCounterViewModel();

        [DependsOnProperty(nameof(AlreadyInstalledPersantage))]
        public string InstalledLableText
        {
            get
            {
                // Shows the in-progress text until the percentage moves off 0, then the
                // already-installed text.
                return AlreadyInstalledPersantage == 0 ? $"{Localization.Installation} ..." : Localization.AlreadyInstalled;
            }
        }

        public System.Windows.Input.ICommand CancellInstallCommand { get; set; }

        public CancellationToken GetCancellationToken()
        {
            return _installCancellationTokenSource.Token;
        }

        public void SetAlreadyInstalledByCount(int count)
        {
            AlreadyInstalledCount = count;
            // Math.Round rounds halves to even: 1 of 8 gives 12.5, shown as 12, while 3 of 8 gives
            // 37.5, shown as 38.
            AlreadyInstalledPersantage = (int)Math.Round(100.0 * AlreadyInstalledCount / AllForInstallCount);
            // The count and percentage are plain auto-properties, so this method raises the change
            // for the combined string itself.
            OnPropertyChanged(nameof(ProcessInfoString));
        }

        public void AddOneForAlreadyInstalledByCount()
        {
            AlreadyInstalledCount++;
            AlreadyInstalledPersantage = (int)Math.Round(100.0 * AlreadyInstalledCount / AllForInstallCount);
            OnPropertyChanged(nameof(ProcessInfoString));
        }

        public void StartInstall(Apk apk)
        {
            InstallationTimeCounterViewModel.Start();
            if (!string.IsNullOrEmpty(CurrentApkForInstall.Label))
                RunOnUiThread(() => InstalledApplications.Add(CurrentApkForInstall));
            CurrentApkForInstall = apk.GetTinyInfo();
        }

        public void SetAlreadyInstalledByPersantage(int persantage)
        {
            AlreadyInstalledPersantage = persantage;
            // Inverse of the count formula: 50 percent of 7 gives 3.5, which rounds to 4.
            AlreadyInstalledCount = (int)Math.Round(((AlreadyInstalledPersantage * AllForInstallCount)/100.0));
            OnPropertyChanged(nameof(ProcessInfoString));
        }

        public void Report(int value, string packageName)
        {
            // The reported value is taken as a percentage, not as a count.
            SetAlreadyInstalledByPersantage(value);
            if (!string.IsNullOrEmpty(CurrentApkForInstall.Label))
                RunOnUiThread(() => InstalledApplications.Add(CurrentApkForInstall));
            // An unknown package name falls back to the empty-label placeholder, so that entry is
            // not added to InstalledApplications on the next report.
            CurrentApkForInstall = _apkManager.FindTinyApkInfoByPackageName(packageName) ?? new AppShortcut(string.Empty, AppConfig.DefaultApkIconPath);
        }

        /// <summary>
        /// Shows the backup confirmation message; BackupStarted hides it again once the backup
        /// itself begins.
        /// </summary>
        public void BackupCommandStarted()
        {
            IsNeedToConfirmBackupMessageVisible = true;
        }

        public void BackupStarted()
        {
            IsNeedToConfirmBackupMessageVisible = false;
        }

        public void BackupIsEnded()
        {
            
        }

        public void Flush(string allData)
        {
            // Writes the received text to the local log only; nothing is shown in the view.
            DI.ServiceLocator.LoggingManager.WriteLogLocal(allData);
        }
    }
}
