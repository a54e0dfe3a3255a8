/*
 * Drives the backup popup and acts as the reporter that a backup routine calls from a worker
 * thread. Progress rows are created per requested data type and handed out by GetDataItemBy. When
 * apps must be chosen, SetInstalledApksForUser and WaitForUserAnswer block the worker on an
 * AutoResetEvent until UserAnswered or a confirmed cancel releases it. Cancellation flows through
 * one token source whose callback hides the control, and notifications naming a phone keep the
 * preparing indicator unchanged for that phone's process.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using MVVMBase.Commands;
using PackageAssistant.DI;
using PackageAssistant.ViewModels.Pages;
using SharpAdbClient;
using PackageAssistant.Data.Enums;
using PackageAssistant.ViewModels.Base;
using App;

namespace PackageAssistant.ViewModels.Controls
{
    public class BackupDataViewModel : TinyBasePopupViewModel, IProcessReporter, IProgressReporter
    {
        private readonly CancellationTokenSource _backupDataCancellationTokenSource;
        private readonly AutoResetEvent _autoResetEvent;
        private bool _cancelInvoked;
        public event EventHandler<VisibilityEventArgs> ProcessChangedEvent;
        private bool _processCompleated;
        private readonly AndroidDevice _currentDevice;

        public ICommand CancelOrCompleateBackupCommand { get; }
        public ICommand UserAnsweredCommand { get; }
        public ICommand SelectUnselectApplicationsCommand { get; }

        public TransferDataItemViewModel[] CurrentDeviceDataItems { get; }
        private bool _phoneHandling;
        private string _currentPhoneName;

        public BackupDataViewModel(AndroidDevice device, DeviceDataType[] dataTypes)
        {
            _cancelInvoked = false;
            _phoneHandling = false;
            _currentPhoneName = string.Empty;
            _installedApks = null;
            _backupDataCancellationTokenSource = new CancellationTokenSource();
            // This callback runs when Cancel is called, so a confirmed cancel also hides the
            // popup.
            _backupDataCancellationTokenSource.Token.Register(() => ControlVisible = false);
            // It starts signaled so the first SetInstalledApksForUser passes its WaitOne without
            // blocking.
            _autoResetEvent = new AutoResetEvent(true);
            _currentDevice = device;
            _processCompleated = false;
            DeviceIsPrepearing = false;
            CurrentDeviceDataItems = dataTypes.Select(dataType => new TransferDataItemViewModel(dataType, false)).ToArray();
            UserAnsweredCommand = new MvvmCommand(UserAnswered);
            SelectUnselectApplicationsCommand = new MvvmCommand(SelectUnselectApplications);
            CancelOrCompleateBackupCommand = new MvvmCommand(CancelOrCompleateBackup);
            _currentDevice.DeviceData.CompleatBackupEvent += HandleCompleteBackupEvent;
            PackageAssistantApp.ChangeLocalization += LocalizedChangeHandler;
        }

        public InstalledApkPAHelperModel[] InstalledApks => _installedApks;

        public string InstalledApksDescriptionString
        {
            get
            {
                if (InstalledApks == null) return string.Empty;
                // Gives the count and summed size of checked apps; for example, two checked apps
                // of 10 and 25 Mb give "2 (35 Mb)". It is empty while no list is set.
                return $"{InstalledApks.Count(apk => apk.IsChecked)} ({InstalledApks.Where(apk => apk.IsChecked).Sum(apk => apk.SizeInMb)} Mb)";
            }
        }

        private InstalledApkPAHelperModel[] _installedApks;

        private void SetDeviceIsPreparing(bool isPreparing)
        {
            // Skips redundant notifications, and also raises ProcessIsVisible because that
            // property derives from this flag.
            if (DeviceIsPrepearing == isPreparing) return;
            DeviceIsPrepearing = isPreparing;
            OnPropertyChanged(nameof(DeviceIsPrepearing), nameof(ProcessIsVisible));
        }

        public bool ProcessCompleated
        {
            get => _processCompleated;
            private set
            {
                _processCompleated = value;
                OnPropertyChanged(nameof(ProcessCompleated), nameof(CancellationButtonText));
            }
        }

        public bool InstalledApksVisible => InstalledApks != null;
        /// <summary>
        /// Completion wins over a pending cancel, and the text is looked up dynamically so it
        /// follows the current language.
        /// </summary>
        public string CancellationButtonText => _processCompleated ? Localization.Ready : _cancelInvoked ? Localization.WaitCancel : Localization.Cancel;
        public bool DeviceIsPrepearing { get; private set; }
        /// <summary>
        /// Progress rows are shown only while the device is neither preparing nor showing the app
        /// list.
        /// </summary>
        public bool ProcessIsVisible => !DeviceIsPrepearing && !InstalledApksVisible;

        private void LocalizedChangeHandler(Object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CancellationButtonText));
        }

        public CancellationToken GetCancellationToken()
        {
            return _backupDataCancellationTokenSource.Token;
        }

        private void HandleCompleteBackupEvent(object sender, CompleateBackupEventArgs args)
        {
            ServiceLocator.LoggingManager.WriteLogLocal(args.Logs);
        }

        public DataItemProgress GetDataItemBy(DeviceDataType deviceDataType)
        {
            // Returns null when no row has that type; otherwise the row is marked in process
            // before it is returned.
            var dataItem = CurrentDeviceDataItems.Where(deviceDataItem => deviceDataItem.DeviceDataType == deviceDataType).FirstOrDefault();
            dataItem?.SetMessageType(TransferDataMessage.InProcess);
            return dataItem;
        }

        public void SetInstalledApksForUser(InstalledApkPAHelperModel[] installedApks)
        {
            _installedApks = installedApks;
            foreach (var apk in installedApks) apk.IsCheckedWasChanged += HandleInstalledItemClick;
            OnPropertyChanged(nameof(InstalledApks), nameof(InstalledApksVisible), nameof(ProcessIsVisible), nameof(InstalledApksDescriptionString));
            // Consumes the signal left by the constructor or by the previous WaitForUserAnswer, so
            // it normally returns at once.
            _autoResetEvent.WaitOne();
        }

        public void WaitForUserAnswer()
        {
            // Blocks the caller until UserAnswered sets the event, then re-signals it so the next
            // SetInstalledApksForUser does not block.
            _autoResetEvent.WaitOne();
            _autoResetEvent.Set();
        }

        private void UserAnswered(object executeParam)
        {
            // Clearing the list makes InstalledApksVisible false before the waiting worker is
            // released.
            _installedApks = null;
            OnPropertyChanged(nameof(InstalledApks), nameof(InstalledApksVisible), nameof(ProcessIsVisible));
            _autoResetEvent.Set();
        }

        private async void CancelOrCompleateBackup(object execureParam)
        {
            if (_processCompleated)
            {
                // After completion the button closes the popup instead of cancelling.
                ProcessChangedEvent?.Invoke(this, new VisibilityEventArgs(false));
                ControlVisible = false;
                return;
            }

            var userAnsver = await ConfirmationDialogs.ConfirmCancelProcess();
            if (!userAnsver.YesButtonWasClicked) return;
            _cancelInvoked = true;
            OnPropertyChanged(nameof(CancellationButtonText));
            _backupDataCancellationTokenSource.Cancel();
            // Releases a worker blocked in WaitForUserAnswer so it can observe the cancelled
            // token.
            if (InstalledApksVisible) UserAnswered(null);
        }

        public void HandleStartBackupEvent()
        {
            ControlVisible = true;
        }

        public void HandleEndBackupEvent()
        {
            ProcessCompleated = true;
        }

        private void SelectUnselectApplications(object execureParam)
        {
            if (InstalledApks == null) return;
            foreach (var apk in InstalledApks)
            {
                // Only the string "True" checks every app; null or any other value unchecks all of
                // them.
                apk.IsChecked = execureParam != null && execureParam.Equals("True");
            }
        }

        private void HandleInstalledItemClick(Object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(InstalledApksDescriptionString));
        }

        public void StartProcess(long allCount)
        {
            // While a phone notification is being handled, the preparing indicator stays
            // unchanged.
            if (_phoneHandling) return;
            SetDeviceIsPreparing(true);
        }

        public void SetStatus(long count, long all, long success)
        {
        }

        public void CompleteProcess(bool result)
        {
            if (_phoneHandling)
            {
                // Ends that phone's process without touching the preparing indicator.
                _phoneHandling = false;
                _currentPhoneName = String.Empty;
                return;
            }
            SetDeviceIsPreparing(false);
        }

        public void SetStatus(string progress)
        {
        }

        public void SendNotification(string notification)
        {
            // Other notifications are ignored. For example, "CurrentPhone:A1" marks a phone as
            // handled and stores "A1"; Replace removes every occurrence of the prefix, not only
            // the leading one.
            if (!notification.StartsWith("CurrentPhone:"))
                return;
            _phoneHandling = true;
            _currentPhoneName = notification.Replace("CurrentPhone:", string.Empty);
        }

        public override void Dispose()
        {
            base.Dispose();
            _currentDevice.DeviceData.CompleatBackupEvent -= HandleCompleteBackupEvent;
            PackageAssistantApp.ChangeLocalization -= LocalizedChangeHandler;
        }
    }
}
