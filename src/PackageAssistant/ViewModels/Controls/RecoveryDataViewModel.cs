/*
 * Drives a popup that shows progress while data is recovered onto an Android device. The
 * constructor builds one TransferDataItemViewModel per requested data type, sets up the
 * cancel/finish and reboot commands, and subscribes to the device's backup-completed event and the
 * app localization event; Dispose removes those subscriptions. A running recovery process calls
 * back through the reporter interfaces. Its start and end calls show the popup and mark it
 * complete, StartProcess and CompleteProcess track device preparation, and SendNotification
 * switches into a phone-handling mode that shows a confirm-on-device overlay.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using App;
using Plugin.Localization;
using SharpAdbClient;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Pages;
using System.Threading.Tasks;
using MVVMBase.Commands;

namespace PackageAssistant.ViewModels.Controls
{
    public class RecoveryDataViewModel : TinyBasePopupViewModel, IDataItemOwner, IProcessReporter, IProgressReporter
    {
        #region NeedFileds

        /// <summary>
        /// The token is handed out through GetCancellationToken. Cancelling it also hides the
        /// control, through the callback registered in the constructor.
        /// </summary>
        private readonly CancellationTokenSource _recoveryDataCancellationTokenSource;
        private bool _cancelInvoked;
        private bool _processCompleated;
        private readonly AndroidDevice _currentDevice;
        /// <summary>
        /// This is set by a "CurrentPhone:" notification. While it is true, StartProcess and
        /// CompleteProcess leave DeviceIsPrepearing alone, and CompleteProcess clears the
        /// permissions overlay instead.
        /// </summary>
        private bool _phoneHandling;
        private bool _isNeedCheckSms;
        private bool _isPermissionsRequested;
        /// <summary>
        /// Holds the name from the last "CurrentPhone:" notification. When it is empty,
        /// ConfirmActionOnDevice falls back to the device's own name.
        /// </summary>
        private string _currentPhoneName;
        #endregion

        #region Methods
        /// <summary>
        /// Notifications are raised only when the value actually changes. ProcessIsVisible is
        /// raised as well because it depends on DeviceIsPrepearing.
        /// </summary>
        private void SetDeviceIsPreparing(bool isPreparing)
        {
            if (DeviceIsPrepearing != isPreparing)
            {
                DeviceIsPrepearing = isPreparing;
                OnPropertyChanged(nameof(DeviceIsPrepearing), nameof(ProcessIsVisible));
            }
        }

        /// <summary>
        /// Re-raises every property whose text or image path depends on the current culture, so
        /// bindings pick up the new language.
        /// </summary>
        private void LocalizadChangeHendler(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(CheckSmsLocalizedPath));
            OnPropertyChanged(nameof(RequestPermissionsLocalizedPath));
            OnPropertyChanged(nameof(ConfirmActionOnDevice));
            OnPropertyChanged(nameof(RebootButtonText));
            OnPropertyChanged(nameof(CancellationButtonText));
        }

        /// <summary>
        /// Writes the logs carried by the device's backup-completed event to the local log.
        /// </summary>
        private void HandleCompleatRecoveryEvent(object sender, CompleateBackupEventArgs args)
        {
            ServiceLocator.LoggingManager.WriteLogLocal(args.Logs);
        }

        /// <summary>
        /// After completion the same button closes the popup: it raises ProcessChangedEvent with
        /// false and hides the control. Otherwise it asks for confirmation. On yes it records the
        /// cancel request, so the button text becomes WaitCancel, and then cancels the token.
        /// </summary>
        private async void CancelOrCompleateRecovery(object execureParam)
        {
            if (_processCompleated)
            {
                ProcessChangedEvent?.Invoke(this, new VisibilityEventArgs(false));
                ControlVisible = false;
                return;
            }

            var confirmResult = await ConfirmationDialogs.ConfirmCancelProcess();
            if (!confirmResult.YesButtonWasClicked)
                return;
            _cancelInvoked = true;
            OnPropertyChanged(nameof(CancellationButtonText));
            _recoveryDataCancellationTokenSource.Cancel();
        }

        public RecoveryDataViewModel(AndroidDevice androidDevice, DeviceDataType[] includeData)
        {
            _cancelInvoked = false;
            _phoneHandling = false;
            _isNeedCheckSms = false;
            _isPermissionsRequested = false;
            _currentPhoneName = string.Empty;
            _recoveryDataCancellationTokenSource = new CancellationTokenSource();
            // Cancellation hides the popup at once, whenever the running process itself stops.
            _recoveryDataCancellationTokenSource.Token.Register(() => { ControlVisible = false; });
            _processCompleated = false;
            _currentDevice = androidDevice;
            DeviceIsPrepearing = false;
            // SMS items are built with this object as their IDataItemOwner; every other data type
            // uses the constructor without an owner.
            CurrentDeviceDataItems =
                               includeData.Select(
                                   dataType => dataType == DeviceDataType.SMS
                                       ? new TransferDataItemViewModel(dataType, this, false)
                                       : new TransferDataItemViewModel(dataType, false)).ToArray();
            CancelOrCompleateRecoveryCommand =
                           new MvvmCommand(CancelOrCompleateRecovery);
            RebootDeviceCommand = new MvvmCommand(RebootDevice);
            _currentDevice.DeviceData.CompleatBackupEvent +=
                HandleCompleatRecoveryEvent;
            PackageAssistantApp.ChangeLocalization += LocalizadChangeHendler;
        }
        #endregion

        #region Events

        public event EventHandler<VisibilityEventArgs> ProcessChangedEvent;

        #endregion

        #region Properties
        public ICommand CancelOrCompleateRecoveryCommand { get; }

        public ICommand RebootDeviceCommand { get; }
        
        public TransferDataItemViewModel[] CurrentDeviceDataItems { get; }

        public bool IsNeedCheckSms
        {
            get => _isNeedCheckSms;
            set
            {
                if (value != _isNeedCheckSms)
                {
                    _isNeedCheckSms = value;
                    OnPropertyChanged(nameof(IsNeedCheckSms), nameof(DeviceOverlayVisible), nameof(ConfirmActionOnDevice), nameof(ProcessIsVisible));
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
                    OnPropertyChanged(nameof(PermissionsRequested), nameof(DeviceOverlayVisible), nameof(ConfirmActionOnDevice), nameof(ProcessIsVisible));
                }
            }
        }

        /// <summary>
        /// The setter raises notifications even when the value is unchanged. It also refreshes
        /// CancellationButtonText, because that text depends on this flag.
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

        public bool DeviceOverlayVisible => IsNeedCheckSms || PermissionsRequested;

        /// <summary>
        /// Completion takes priority over cancellation, so a completed process shows Ready even
        /// after a cancel was requested.
        /// </summary>
        public string CancellationButtonText
        {
            get
            {
                if (_processCompleated)
                    return Localization.Ready;
                if (_cancelInvoked)
                    return Localization.WaitCancel;
                return Localization.Cancel;
            }
        }
        
        public bool DeviceIsPrepearing { get; private set; }

        public string CheckSmsLocalizedPath =>
            AppPaths.GetCheckSmsImagePath(
                CrossLocalization
                    .Current
                    .CurrentCulture
                    .Name);

        public string RequestPermissionsLocalizedPath =>
            AppPaths.GetRequestPermissionsImagePath(
            CrossLocalization
                .Current
                .CurrentCulture
                .Name);

        /// <summary>
        /// With no phone name reported, the text ends with _currentDevice.Name. After the
        /// notification "CurrentPhone:X" it ends with X.
        /// </summary>
        public string ConfirmActionOnDevice => $"{Localization.PleaseConfirmOnTheDevice} {(string.IsNullOrEmpty(_currentPhoneName) ? _currentDevice.Name : _currentPhoneName)}";

        public string RebootButtonText => $"{Localization.Reboot} {_currentDevice.MemoryDescriptionName}";

        /// <summary>
        /// Progress is shown only when the device is not preparing and neither the SMS-check
        /// overlay nor the permissions overlay is up.
        /// </summary>
        public bool ProcessIsVisible => !DeviceIsPrepearing && !DeviceOverlayVisible;

        #endregion

        #region Overrides

        public CancellationToken GetCancellationToken() => _recoveryDataCancellationTokenSource.Token;

        /// <summary>
        /// Returns the first item whose DeviceDataType matches, or null. A found item is also
        /// switched to the InProcess message, so looking an item up marks it as in progress.
        /// </summary>
        public DataItemProgress GetDataItemBy(DeviceDataType deviceDataType)
        {
            var item = CurrentDeviceDataItems.Where(deviceDataItem => deviceDataItem.DeviceDataType == deviceDataType).FirstOrDefault();
            item?.SetMessageType(TransferDataMessage.InProcess);
            return item;
        }

        public void HandleStartRecoveryEvent()
        {
            ControlVisible = true;
        }

        public void HandleEndRecoveryEvent()
        {
            ProcessCompleated = true;
        }

        private async Task RebootDevice(object execureParam)
        {
            await _currentDevice.RebootAsync(CancellationToken.None);
        }

        /// <summary>
        /// While a phone is being handled, the preparing state is not entered.
        /// </summary>
        public void StartProcess(long allCount)
        {
         if(!_phoneHandling)
            SetDeviceIsPreparing(true);
        }

        public void SetStatus(long count, long all, long success)
        {
        }

        /// <summary>
        /// In phone-handling mode this ends that mode by clearing the permissions overlay, the flag
        /// and the stored phone name. Otherwise it leaves the preparing state.
        /// </summary>
        public void CompleteProcess(bool result)
        {
            if(_phoneHandling)
            {
                PermissionsRequested = false;
                _phoneHandling = false;
                _currentPhoneName = string.Empty;
            }
            else
                SetDeviceIsPreparing(false);
        }

        /// <summary>
        /// If the process had completed, ProcessCompleated is reset to false on a background task
        /// after a 500 ms pause rather than immediately. The token source is then disposed, both
        /// event subscriptions are removed and each item is disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (ProcessCompleated)
                new Task(() =>
                         {
                             Thread.Sleep(500);
                             ProcessCompleated = false;
                         }).Start();
            _recoveryDataCancellationTokenSource.Dispose();
            _currentDevice.DeviceData.CompleatBackupEvent -=
                HandleCompleatRecoveryEvent;
            if(CurrentDeviceDataItems !=null)
            {
                foreach (var dataItem in CurrentDeviceDataItems)
                {
                    dataItem.Dispose();
                }
            }
            PackageAssistantApp.ChangeLocalization -= LocalizadChangeHendler;
        }

        public void SetStatus(string progress)
        {
        }

        /// <summary>
        /// "CurrentPhone:&lt;name&gt;" enters phone-handling mode and keeps the text with the
        /// prefix removed; Replace removes every occurrence of the prefix, not only the leading
        /// one. Exactly "PermissionsRequested" shows the permissions overlay, and anything else is
        /// ignored.
        /// </summary>
        public void SendNotification(string notification)
        {
            if(notification.StartsWith("CurrentPhone:"))
            {
                _phoneHandling = true;
                _currentPhoneName = notification.Replace("CurrentPhone:", string.Empty);
            }else if(notification.Equals("PermissionsRequested"))
            {
                PermissionsRequested = true;
            }
        }
        #endregion
    }
}
