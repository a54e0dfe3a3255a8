/*
 * Drives a popup that tracks a transfer of data from one device to another and pauses the
 * background transfer for user decisions. The constructor builds one progress item per requested
 * operation, subscribes to backup-confirmation and backup-completion events on both devices, and
 * wires the commands. A background worker reports through StartProcess, CompleteProcess and
 * SendNotification, which flip overlay flags. IsProgressVisible is derived from those flags and is
 * true only when the device is not preparing and no overlay is up. The worker and the
 * UserAnsweredCommand meet on one shared AutoResetEvent, and all cancellation goes through one
 * token source whose cancellation also hides the popup.
 */
using App;
using MVVMBase;
using MVVMBase.Commands;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using Plugin.Localization;
using SharpAdbClient;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PackageAssistant.ViewModels.Controls
{
    public class TransferDataPopupViewModel : TinyBasePopupViewModel, IDataItemOwner, IProcessReporter, IProgressReporter
    {
        /// <summary>
        /// Handed to the worker through GetCancellationToken; the registration in the constructor
        /// makes Cancel hide the popup as well.
        /// </summary>
        private readonly CancellationTokenSource _transferDataCancellationTokenSource;
        /// <summary>
        /// Created signaled, so the first SetInstalledApksForUser consumes that signal and returns
        /// at once, leaving the event unsignaled. WaitForUserAnswer then blocks until UserAnswered
        /// sets it.
        /// </summary>
        private readonly AutoResetEvent _autoResetEvent;
        private readonly TransferRequestEventArgs _transferDataEventArgs;
        /// <summary>
        /// Once true it selects the "wait for cancel" button text until the process completes;
        /// nothing resets it.
        /// </summary>
        private bool _cancelInvoked;
        private IRebootable _rebootableDelegate;
        /// <summary>
        /// True from a "CurrentPhone:" notification until the next CompleteProcess. While it is
        /// set, StartProcess skips the preparing state and CompleteProcess clears the permission
        /// overlay instead.
        /// </summary>
        private bool _phoneHandling;
        private bool _processCompleated;
        private bool _isNeedCheckSms;
        private bool _isPermissionsRequested;
        private InstalledApkPAHelperModel[] _installedApks;
        /// <summary>
        /// Empty means ConfirmActionOnDevice falls back to the target device's name.
        /// </summary>
        private string _currentPhoneName;


        /// <summary>
        /// Raised with false only when the user closes a popup whose process has completed.
        /// </summary>
        public event EventHandler<VisibilityEventArgs> ProcessChangedEvent;
        public ICommand CancelOrCompleateTransferCommand { get; }
        public ICommand UserAnsweredCommand { get; }
        public ICommand SelectUnselectApplicationsCommand { get; }
        public ICommand RebootToDeviceCommand { get; }


        public TransferDataItemViewModel[] CurrentDeviceTransferItems { get; }
        /// <summary>
        /// The setter moves the IsCheckedWasChanged subscription from the old array to the new one,
        /// so the old items stop refreshing the description. Setting null, as UserAnswered does,
        /// unsubscribes every item and hides the list.
        /// </summary>
        public InstalledApkPAHelperModel[] InstalledApks
        {
            get => _installedApks;
            private set
            {
                if (_installedApks != null)
                {
                    foreach (var apk in _installedApks)
                    {
                        UnsubscribeInstalledApk(apk);
                    }
                }

                _installedApks = value;

                if (_installedApks != null)
                {
                    foreach (var apk in _installedApks)
                    {
                        SubscribeInstalledApk(apk);
                    }
                }

                OnPropertyChanged(nameof(InstalledApks), nameof(InstalledApksVisible), nameof(InstalledApksDescriptionString), nameof(DeviceFromOverlayVisible), nameof(IsProgressVisible));
            }
        }
        public string InstalledApksDescriptionString
        {
            get
            {
                if (InstalledApks == null)
                {
                    return string.Empty;
                }

                // Counts and sums only checked apps; for example, three apps with two checked at
                // 10 and 25 Mb give "2 (35 Mb)".
                return $"{InstalledApks.Count(apk => apk.IsChecked)} ({InstalledApks.Where(apk => apk.IsChecked).Sum(apk => apk.SizeInMb)} Mb)";
            }
        }


        public bool IsNeedCheckSms
        {
            get => _isNeedCheckSms;
            set
            {
                if (value != _isNeedCheckSms)
                {
                    _isNeedCheckSms = value;
                    // Besides its own value, this flag feeds DeviceOverlayVisible and the
                    // confirmation text, so those dependents are raised too.
                    OnPropertyChanged(nameof(IsNeedCheckSms), nameof(IsNeedConfirmBackupDeviceTo), nameof(DeviceOverlayVisible), nameof(ConfirmActionOnDevice), nameof(IsProgressVisible));
                }
            }
        }
        public bool PermissionsRequested
        {
            get => _isPermissionsRequested;
            set
            {
                if (value != _isPermissionsRequested)
                {
                    _isPermissionsRequested = value;
                    OnPropertyChanged(nameof(PermissionsRequested), nameof(DeviceOverlayVisible), nameof(ConfirmActionOnDevice), nameof(IsProgressVisible));
                }
            }
        }
        /// <summary>
        /// Unlike the other setters, this one raises change notifications even when the value is
        /// unchanged.
        /// </summary>
        public bool ProcessCompleated
        {
            get => _processCompleated;
            private set
            {
                _processCompleated = value;
                OnPropertyChanged(nameof(ProcessCompleated), nameof(CancellationButtonText));
            }
        }
        /// <summary>
        /// Overlay on the target side: a backup confirmation, the SMS check or a permissions
        /// request.
        /// </summary>
        public bool DeviceOverlayVisible => IsNeedConfirmBackupDeviceTo || IsNeedCheckSms || PermissionsRequested;
        /// <summary>
        /// Overlay on the source side: a backup confirmation or the list of installed apps waiting
        /// for the user's choice.
        /// </summary>
        public bool DeviceFromOverlayVisible => IsNeedConfirmBackupDeviceFrom || InstalledApksVisible;
        public bool IsNeedConfirmBackupDeviceTo { get; private set; }
        public bool IsNeedConfirmBackupDeviceFrom { get; private set; }
        public bool InstalledApksVisible => InstalledApks != null;

        public string CancellationButtonText
        {
            get
            {
                // Completion takes precedence over a pending cancel, so a cancelled-then-finished
                // process shows "Ready".
                if (_processCompleated)
                {
                    return Localization.Ready;
                }
                else if (_cancelInvoked)
                {
                    return Localization.WaitCancel;
                }
                else
                {
                    return Localization.Cancel;
                }
            }
        }
        public bool DeviceIsPrepearing { get; private set; }
        /// <summary>
        /// Always names the target device's memory, because that is the device
        /// RebootToDeviceCommand reboots.
        /// </summary>
        public string RebootButtonText { get => string.Concat(Localization.Reboot, " ", _transferDataEventArgs.ToDevice.MemoryDescriptionName); }
        public string CheckSmsLocalizedPath => AppPaths.GetCheckSmsImagePath(CrossLocalization.Current.CurrentCulture.Name);
        public string RequestPermissionsLocalizedPath => AppPaths.GetRequestPermissionsImagePath(CrossLocalization.Current.CurrentCulture.Name);
        public string ConfirmActionOnDevice => $"{Localization.PleaseConfirmOnTheDevice} {(string.IsNullOrEmpty(_currentPhoneName) ? _transferDataEventArgs.ToDevice.Name : _currentPhoneName)}";


        /// <summary>
        /// Every setter that feeds this property also raises IsProgressVisible explicitly.
        /// </summary>
        [DependsOnPropertyAttribute(nameof(DeviceIsPrepearing), nameof(DeviceOverlayVisible), nameof(DeviceFromOverlayVisible))]
        public bool IsProgressVisible => DeviceIsPrepearing == false && DeviceOverlayVisible == false && DeviceFromOverlayVisible == false;


        public TransferDataPopupViewModel(TransferRequestEventArgs transferDataEventArgs) : base()
        {
            _cancelInvoked = false;
            _phoneHandling = false;
            _isNeedCheckSms = false;
            _isPermissionsRequested = false;
            _currentPhoneName = string.Empty;
            _installedApks = null;
            _transferDataCancellationTokenSource = new CancellationTokenSource();
            // Hides the popup whenever the transfer token is cancelled, whether the cancel comes
            // from the user or elsewhere.
            _transferDataCancellationTokenSource.Token.Register(() => this.ControlVisible = false);

            _autoResetEvent = new AutoResetEvent(true);
            IsNeedConfirmBackupDeviceFrom = false;
            IsNeedConfirmBackupDeviceTo = false;
            DeviceIsPrepearing = false;
            _transferDataEventArgs = transferDataEventArgs;
            _processCompleated = false;
            // APK and APK_AND_DATA items are built with true; SMS also gets this view model as its
            // owner. Every other type gets false.
            CurrentDeviceTransferItems = _transferDataEventArgs.Operations
                .Select(trasferDataType =>
                {
                    switch (trasferDataType)
                    {
                        case DeviceDataType.APK:
                        case DeviceDataType.APK_AND_DATA:
                            return new TransferDataItemViewModel(trasferDataType, true);
                        case DeviceDataType.SMS:
                            return new TransferDataItemViewModel(trasferDataType, this, true);
                    }

                    return new TransferDataItemViewModel(trasferDataType, false);
                })
                .ToArray();
            UserAnsweredCommand = new MvvmCommand(UserAnswered);
            SelectUnselectApplicationsCommand = new MvvmCommand(SelectUnselectApplications);
            CancelOrCompleateTransferCommand = new MvvmCommand(CancelOrCompleateTransfer);
            RebootToDeviceCommand = new MvvmCommand(RebootToDevice);
            // Confirmation events toggle the two overlay flags, and completion events from either
            // device only forward their logs.
            _transferDataEventArgs.FromDevice.DeviceData.IsNeedToConfirmBackupEvent += HandleIsNeedConfirmBackupDeviceFrom;
            _transferDataEventArgs.FromDevice.DeviceData.BackupConfirmedEvent += HandleBackupConfirmedDeviceFrom;
            _transferDataEventArgs.ToDevice.DeviceData.IsNeedToConfirmBackupEvent += HandleIsNeedConfirmBackupDeviceTo;
            _transferDataEventArgs.ToDevice.DeviceData.BackupConfirmedEvent += HandleBackupConfirmedDeviceTo;
            _transferDataEventArgs.ToDevice.DeviceData.CompleatBackupEvent += HandleCompleatBackupEvent;
            _transferDataEventArgs.FromDevice.DeviceData.CompleatBackupEvent += HandleCompleatBackupEvent;
            // The reboot target is fixed to the destination device for the popup's lifetime.
            _rebootableDelegate = _transferDataEventArgs.ToDevice;
            PackageAssistantApp.ChangeLocalization += LocalizadChangeHendler;
        }


        public CancellationToken GetCancellationToken()
        {
            return _transferDataCancellationTokenSource.Token;
        }

        /// <summary>
        /// Returns the first item of that type, or null if none was requested. As a side effect it
        /// marks the found item InProcess, so every lookup flags that item.
        /// </summary>
        public DataItemProgress GetTransferItemBy(DeviceDataType deviceDataType)
        {
            TransferDataItemViewModel result = CurrentDeviceTransferItems.Where(deviceDataItem => deviceDataItem.DeviceDataType == deviceDataType).FirstOrDefault();

            if (result != null)
            {
                result.SetMessageType(TransferDataMessage.InProcess);
            }

            return result;
        }

        /// <summary>
        /// Publishes the app list before waiting so the UI shows it. With the event in its initial
        /// signaled state, this WaitOne returns immediately.
        /// </summary>
        public void SetInstalledApksForUser(InstalledApkPAHelperModel[] installedApks)
        {
            InstalledApks = installedApks;
            _autoResetEvent.WaitOne();
        }

        /// <summary>
        /// Blocks until UserAnswered signals, then sets the event again so a later wait is not
        /// stuck. Because the caller blocks, it must run off the thread that executes the commands.
        /// </summary>
        public void WaitForUserAnswer()
        {
            _autoResetEvent.WaitOne();
            _autoResetEvent.Set();
        }

        public void HandleStartTransferEvent()
        {
            this.ControlVisible = true;
        }

        public void HandleEndTransferEvent()
        {
            ProcessCompleated = true;
        }

        /// <summary>
        /// allCount is ignored; only the preparing state is toggled, and not while a phone is being
        /// handled.
        /// </summary>
        public void StartProcess(long allCount)
        {
            if (!_phoneHandling)
            {
                SetDeviceIsPreparing(true);
            }
        }

        /// <summary>
        /// Counts are not shown, so this is a no-op.
        /// </summary>
        public void SetStatus(long count, long all, long success)
        {
            return;
        }

        /// <summary>
        /// Ends either the phone step, clearing the permission overlay and name, or the preparing
        /// state, depending on which one StartProcess saw.
        /// </summary>
        public void CompleteProcess(bool result)
        {
            if (_phoneHandling)
            {
                PermissionsRequested = false;
                _phoneHandling = false;
                _currentPhoneName = string.Empty;
            }
            else
            {
                SetDeviceIsPreparing(false);
            }
        }

        public void SetStatus(string progress)
        {
            return;
        }

        /// <summary>
        /// Recognises two messages and ignores all others. For example, "CurrentPhone:A1" stores
        /// "A1" as the phone name, and "PermissionsRequested" raises the permissions overlay. A
        /// null notification throws on StartsWith.
        /// </summary>
        public void SendNotification(string notification)
        {
            if (notification.StartsWith("CurrentPhone:"))
            {
                _phoneHandling = true;
                // Replace removes every occurrence of the prefix, not only the leading one.
                _currentPhoneName = notification.Replace("CurrentPhone:", string.Empty);
            }
            else if (notification.Equals("PermissionsRequested"))
            {
                PermissionsRequested = true;
            }
        }


        /// <summary>
        /// Notifies only on a real change.
        /// </summary>
        private void SetDeviceIsPreparing(bool isPreparing)
        {
            if (this.DeviceIsPrepearing != isPreparing)
            {
                this.DeviceIsPrepearing = isPreparing;
                this.OnPropertyChanged(nameof(DeviceIsPrepearing), nameof(IsProgressVisible));
            }
        }
        /// <summary>
        /// Refreshes every property whose text or image path depends on the current culture.
        /// </summary>
        private void LocalizadChangeHendler(object sender, EventArgs e)
        {
            this.OnPropertyChanged(nameof(CheckSmsLocalizedPath));
            this.OnPropertyChanged(nameof(RequestPermissionsLocalizedPath));
            this.OnPropertyChanged(nameof(ConfirmActionOnDevice));
            this.OnPropertyChanged(nameof(RebootButtonText));
            this.OnPropertyChanged(nameof(CancellationButtonText));
        }

        /// <summary>
        /// The four confirmation handlers each check the current flag first, so repeated events do
        /// not raise redundant notifications.
        /// </summary>
        private void HandleIsNeedConfirmBackupDeviceFrom(object sender, EventArgs args)
        {
            if (IsNeedConfirmBackupDeviceFrom == false)
            {
                IsNeedConfirmBackupDeviceFrom = true;
                this.OnPropertyChanged(nameof(IsNeedConfirmBackupDeviceFrom), nameof(DeviceFromOverlayVisible), nameof(IsProgressVisible));
            }
        }
        private void HandleIsNeedConfirmBackupDeviceTo(object sender, EventArgs args)
        {
            if (IsNeedConfirmBackupDeviceTo == false)
            {
                IsNeedConfirmBackupDeviceTo = true;
                this.OnPropertyChanged(nameof(IsNeedConfirmBackupDeviceTo), nameof(DeviceOverlayVisible), nameof(IsProgressVisible));
            }
        }
        private void HandleBackupConfirmedDeviceFrom(object sender, EventArgs args)
        {
            if (IsNeedConfirmBackupDeviceFrom == true)
            {
                IsNeedConfirmBackupDeviceFrom = false;
                this.OnPropertyChanged(nameof(IsNeedConfirmBackupDeviceFrom), nameof(DeviceFromOverlayVisible), nameof(IsProgressVisible));
            }
        }
        private void HandleBackupConfirmedDeviceTo(object sender, EventArgs args)
        {
            if (IsNeedConfirmBackupDeviceTo == true)
            {
                IsNeedConfirmBackupDeviceTo = false;
                this.OnPropertyChanged(nameof(IsNeedConfirmBackupDeviceTo), nameof(DeviceOverlayVisible), nameof(IsProgressVisible));
            }
        }
        /// <summary>
        /// Both devices share this handler; it only writes the completion logs to the local log.
        /// </summary>
        private void HandleCompleatBackupEvent(object sender, CompleateBackupEventArgs args)
        {
            ServiceLocator.LoggingManager.WriteLogLocal(args.Logs);
        }


        /// <summary>
        /// Hiding the list and then setting the event releases a worker blocked in
        /// WaitForUserAnswer.
        /// </summary>
        private void UserAnswered(object executeParam)
        {
            InstalledApks = null;
            _autoResetEvent.Set();
        }
        /// <summary>
        /// If the process has completed, this closes the popup. Otherwise it asks for confirmation,
        /// and a "No" answer leaves everything running.
        /// </summary>
        private async void CancelOrCompleateTransfer(object execureParam)
        {
            if (_processCompleated)
            {
                this.ProcessChangedEvent?.Invoke(this, new VisibilityEventArgs(false));
                this.ControlVisible = false;
                return;
            }
            else if ((await ConfirmationDialogs.ConfirmCancelProcess()).YesButtonWasClicked)
            {
                _cancelInvoked = true;
                this.OnPropertyChanged(nameof(CancellationButtonText));
                // Cancelling also hides the popup through the token registration.
                _transferDataCancellationTokenSource.Cancel();

                // If the app list is still shown, the worker may be blocked waiting for an answer,
                // so it is released to observe the cancellation.
                if (InstalledApksVisible)
                {
                    UserAnswered(null);
                }
            }
        }
        private void SelectUnselectApplications(object execureParam)
        {
            if (InstalledApks != null)
            {
                foreach (var apk in InstalledApks)
                {
                    // Only the string "True" checks every app; null or any other parameter
                    // unchecks them all.
                    apk.IsChecked = execureParam?.Equals("True") ?? false;
                }
            }
        }
        /// <summary>
        /// Recomputes the checked count and size whenever a subscribed app reports a change.
        /// </summary>
        private void HandleInstalledItemClick(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(InstalledApksDescriptionString));
        }
        private async Task RebootToDevice(object execureParam)
        {
            // Runs without the transfer token, so cancelling the transfer does not stop a reboot
            // already in progress.
            await _rebootableDelegate.RebootAsync(CancellationToken.None);
        }
        private void UnsubscribeInstalledApk(InstalledApkPAHelperModel apk)
        {
            apk.IsCheckedWasChanged -= HandleInstalledItemClick;
        }
        private void SubscribeInstalledApk(InstalledApkPAHelperModel apk)
        {
            // Paired with UnsubscribeInstalledApk through the InstalledApks setter, so each item
            // in the current array is subscribed once.
            apk.IsCheckedWasChanged += HandleInstalledItemClick;
        }
    }
}
