/*
 * Drives a page that moves chosen kinds of data between the device this view model was built for
 * and a second, selected connected device. Seven check buttons choose the data kinds, and storage
 * pickers are bound to both devices. StartTransferData checks access, readiness and app
 * verification over USB, builds storage pairs, opens a popup view model and raises
 * StartTransferEvent. The popup's hide event resets the selections and tears the popup down.
 * Callers must call the Subscribe methods to get live device-list and status updates, and Dispose
 * undoes them.
 */
using App;
using MVVMBase;
using MVVMBase.Commands;
using Plugin.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Controls.Information;

namespace PackageAssistant.ViewModels.Pages
{
    public class TransferProcessViewModel : PackageAssistantBaseViewModel, IDisposable
    {
        #region Events
        /// <summary>
        /// Raised only after every check in StartTransferData passes and the popup view model
        /// exists.
        /// </summary>
        public event EventHandler<TransferRequestEventArgs> StartTransferEvent;
        /// <summary>
        /// Forwards the popup's ProcessChangedEvent, keeping the popup as sender.
        /// </summary>
        public event EventHandler<VisibilityEventArgs> ProcessChangedEvent;
        #endregion

        #region Commands

        public ICommand StartTransferDataCommand { get; set; }
        public ICommand SelectAllTransferButtonsCommand { get; set; }
        public ICommand UnselectAllTransferButtonsCommand { get; set; }
        public ICommand SwapDevicesCommand { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// The device this page belongs to, fixed at construction; every CurrentDevice property
        /// reads through it.
        /// </summary>
        private readonly AndroidDevice _currentDevice;
        private TransferDataPopupViewModel _transferDataPopupViewModel;
        /// <summary>
        /// Holds a popup only while a transfer dialog is active; it is set back to null when the
        /// popup hides.
        /// </summary>
        public TransferDataPopupViewModel TransferDataPopupViewModel
        {
            get
            {
                return _transferDataPopupViewModel;
            }
            set
            {
                _transferDataPopupViewModel = value;
                // Change notification fires only for a non-null value, so clearing the popup does
                // not notify bindings.
                if (_transferDataPopupViewModel != null) OnPropertyChanged();
            }
        }
        /// <summary>
        /// One button per data kind, built in the constructor; the check states decide what
        /// GetAllSelectedTransferTypes returns.
        /// </summary>
        public List<TransferDataButtonViewModel> TransferButtons { get; set; }
        #region PageProperties

        /// <summary>
        /// Each read asks the main view model for its device list, removes this page's device from
        /// the returned list and hands it back. Callers that read it twice may get different
        /// contents if devices connect or disconnect in between.
        /// </summary>
        public IReadOnlyCollection<AndroidDevice> AllDevicesWithoutCurrent
        {
            get
            {
                var result = ServiceLocator.MainApplicationViewModel.GetAllDevicesCopy();
                result.Remove(_currentDevice);
                return result;
            }
        }

        public string CurrentDeviceMemoryDescriptionName => _currentDevice.MemoryDescriptionName;
        public List<LocalizedStorageTransferType> CurrentDeviceStorages => _currentDevice.StorageTypesForTransfer;
        public LocalizedStorageTransferType CurrentDeviceSelectedTransferStorage
        {
            get => _currentDevice.SelectedStorageTransferType;
            set
            {
                // A null value is ignored, so a binding that clears its selection cannot wipe the
                // device's chosen storage.
                if (value == null) return;
                _currentDevice.SelectedStorageTransferType = value;
            }
        }
        /// <summary>
        /// The picker is editable only when there is a real choice: one storage shows but cannot
        /// change, and none hides it.
        /// </summary>
        public bool CurrentDeviceStorageTypeCanSelect => CurrentDeviceStorages.Count > 1;
        public bool CurrentDeviceStoragesVisible => CurrentDeviceStorages.Count > 0;
        public AndroidDevice SelectedDevice
        {
            get => GetValue<AndroidDevice>(nameof(SelectedDevice));
            // Moves the status subscription from the old device to the new one. Only the current
            // selection then triggers HandleSelectedDeviceStatusChanged, and reselecting the same
            // device does not add a second handler.
            set
            {
                if (SelectedDevice != null)
                {
                    SelectedDevice.StatusWasChanged -= HandleSelectedDeviceStatusChanged;
                }
                SetValue(value);
                if (value != null)
                {
                    value.StatusWasChanged += HandleSelectedDeviceStatusChanged;
                }
            }
        }
        [DependsOnProperty(nameof(SelectedDevice))] public bool SelectedDeviceStoragesVisible => SelectedDevice != null;
        [DependsOnProperty(nameof(SelectedStorageOfSelectedDevice))]
        public List<LocalizedStorageTransferType> SelectedDeviceStorages => SelectedDevice == null ? new List<LocalizedStorageTransferType>() : SelectedDevice.StorageTypesForTransfer;
        [DependsOnProperty(nameof(SelectedDevice))]
        public LocalizedStorageTransferType SelectedStorageOfSelectedDevice
        {
            get => SelectedDevice?.SelectedStorageTransferType;
            set
            {
                // Both a missing device and a null value are ignored, so the device keeps its last
                // storage choice.
                if (SelectedDevice == null || value == null) return;
                SelectedDevice.SelectedStorageTransferType = value;
            }
        }
        [DependsOnProperty(nameof(SelectedDevice))] public bool SelectedDeviceStorageTypeCanSelect => SelectedDeviceStorages.Count > 1;

        #endregion

        #endregion

        #region Constructors

        public TransferProcessViewModel()
        {
            // This constructor always throws, so an instance can only be made with a device.
            throw new ArgumentNullException(nameof(_currentDevice));
        }

        public TransferProcessViewModel(AndroidDevice device)
        {
            _currentDevice = device;
            _transferDataPopupViewModel = null;
            TransferButtons = new List<TransferDataButtonViewModel>()
            {
                new TransferDataButtonViewModel(DeviceDataType.Contacts),
                new TransferDataButtonViewModel(DeviceDataType.CallHistory),
                new TransferDataButtonViewModel(DeviceDataType.SMS),
                new TransferDataButtonViewModel(DeviceDataType.Video),
                new TransferDataButtonViewModel(DeviceDataType.Audio),
                new TransferDataButtonViewModel(DeviceDataType.Photo),
                new TransferDataButtonViewModel(DeviceDataType.Applications)
            };

            // The async lambda lets the command wait on StartTransferData's dialogs.
            StartTransferDataCommand = new MvvmCommand(async param => await StartTransferData(param));
            SelectAllTransferButtonsCommand = new MvvmCommand(SelectAllTransferButtons);
            UnselectAllTransferButtonsCommand = new MvvmCommand(UnselectAllTransferButtons);
            SwapDevicesCommand = new MvvmCommand(SwapDevices);
        }
        #endregion

        #region Events realization

        public DeviceDataType[] GetAllSelectedTransferTypes()
        {
            // Checked kinds are sorted by the key "not SMS", and false sorts before true, so SMS
            // comes first. OrderBy is stable, so the rest keep button order. Example: Contacts,
            // SMS and Photo checked gives SMS, Contacts, Photo.
            return TransferButtons.Where(button => button.IsChecked)
                .Select(button => button.DeviceDataType)
                .OrderBy(deviceDataType => deviceDataType != DeviceDataType.SMS)
                .ToArray();
        }

        public void ClearAllTransferSelections()
        {
            TransferButtons.ForEach(button => button.IsChecked = false);
        }

        /// <summary>
        /// Returns true when the transfer should stop. If the device reports an error on the
        /// setting that turns off app verification over USB, a dialog is shown, and it returns true
        /// unless the user pressed Continue. Without that error no dialog appears and it returns
        /// false.
        /// </summary>
        async Task<bool> ShowErrorUSBVerificationAsyncFor(AndroidDevice device)
        {
            if (device.ChangeVerifyAppsOverUSBDisableMessageHaveError)
            {
                var askViewModel = new ErrorDialogControlViewModel()
                {
                    Title = Localization.Error,
                    MainMessage = string.Format(Localization.DisableAppsVerificationError, device.Name).Replace(". ", $".{Environment.NewLine}{Environment.NewLine}") + Environment.NewLine + Localization.VerifyAppOverUSBPath,
                    HelpImagePath = AppPaths.GetPackageVerificationImagePath(CrossLocalization.Current.CurrentCulture.Name),
                    ImageWidth = 400,
                    ImageHeight = 200,
                    HyperLinkUrl = VideoLinks.GetTroubleshootVideoUrl(),
                    BottomMessage = Localization.CantGaranteeSuccessfulDataTransfer,
                    WindowMaxWidth = 500,

                };
                await ServiceLocator.UIManager.ShowErrorDialogInformationWindow(askViewModel);
                return !askViewModel.ContinueButtonWasClicked;
            }
            return false;
        }

        /// <summary>
        /// Hooks the new popup's hide and process events; HandleCloseTransferDataPopupViewModel
        /// removes both hooks.
        /// </summary>
        void InitTransferDataPopupViewModel(TransferRequestEventArgs currentEventArgs)
        {
            TransferDataPopupViewModel = new TransferDataPopupViewModel(currentEventArgs);
            TransferDataPopupViewModel.ChangeControlVisible += HandleCloseTransferDataPopupViewModel;
            TransferDataPopupViewModel.ProcessChangedEvent += HandlePopupProcessChangedEvent;
        }

        /// <summary>
        /// The null check makes repeat calls do nothing, so both the popup's hide event and Dispose
        /// can call this.
        /// </summary>
        void HandleCloseTransferDataPopupViewModel()
        {
            if (TransferDataPopupViewModel != null)
            {
                ClearAllTransferSelections();
                TransferDataPopupViewModel.ChangeControlVisible -= HandleCloseTransferDataPopupViewModel;
                TransferDataPopupViewModel.ProcessChangedEvent -= HandlePopupProcessChangedEvent;
                // A popup whose cancellation token is already cancelled is only detached here, not
                // disposed.
                if (!TransferDataPopupViewModel.GetCancellationToken().IsCancellationRequested)
                {
                    TransferDataPopupViewModel.Dispose();
                }
                TransferDataPopupViewModel = null;
            }
        }

        /// <summary>
        /// Checks run in a set order and each failure shows a message and stops. The order is:
        /// access to this device, at least one data kind checked, a second device selected, access
        /// to it, both devices ready with storages chosen, then app verification on this device and
        /// then the other.
        /// </summary>
        async Task StartTransferData(object executeParam)
        {
            if (!_currentDevice.HaveAccessToDevice)
            {
                await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
                {
                    Title = _currentDevice.Serial,
                    ImagePath = "/Resources/Images/EnableUSBDebuging/AllowUSBDebuging_EN.jpg",
                    ImageHeight = 300,
                    ImageWidth = 800
                });
                return;
            }
            if (GetAllSelectedTransferTypes().Length == 0)
            {
                await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
                {
                    Title = Localization.Message,
                    Message = Localization.PleaseCheckAtLeastOneTransferItem
                });
                return;
            }

            if (SelectedDevice != null)
            {
                if (!SelectedDevice.HaveAccessToDevice)
                {
                    await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
                    {
                        Title = SelectedDevice.Serial,
                        ImagePath = "/Resources/Images/EnableUSBDebuging/AllowUSBDebuging_EN.jpg",
                        ImageHeight = 300,
                        ImageWidth = 800
                    });
                    return;
                }
                if (SelectedDevice.SelectedStorageTransferType == null || !SelectedDevice.DeviceIsReadyForWork || _currentDevice.SelectedStorageTransferType == null)
                {
                    await ServiceLocator.UIManager.ShowTextInformationBox(new TextInformationBoxViewModel()
                    {
                        Title = Localization.Error,
                        TextTitle = Localization.DevicesNotReady,
                        Message = Localization.PleaseWaitALittleAndTryAgain,
                    });
                    return;
                }

                if (await ShowErrorUSBVerificationAsyncFor(_currentDevice))
                {
                    return;
                }
                if (await ShowErrorUSBVerificationAsyncFor(SelectedDevice))
                {
                    return;
                }

                // Each pair puts the selected device's storage first and this device's storage
                // second.
                var transferTypesArray = new List<Tuple<StorageType, StorageType>>(2);
                // With neither side set to Bouth, one pair links the two chosen storages directly.
                if (_currentDevice.SelectedStorageTransferType.TransferType != StorageTransferType.Bouth
                    &&
                    SelectedDevice.SelectedStorageTransferType.TransferType != StorageTransferType.Bouth)
                {
                    transferTypesArray.Add(
                        new Tuple<StorageType, StorageType>(
                            StatusTextExtensions.ToStorageType(SelectedDevice.SelectedStorageTransferType.TransferType),
                            StatusTextExtensions.ToStorageType(_currentDevice.SelectedStorageTransferType.TransferType)));
                }
                else if (_currentDevice.SelectedStorageTransferType.TransferType == StorageTransferType.Bouth
                    &&
                    SelectedDevice.SelectedStorageTransferType.TransferType != StorageTransferType.Bouth)
                {
                    transferTypesArray.Add(
                        new Tuple<StorageType, StorageType>(
                            StatusTextExtensions.ToStorageType(SelectedDevice.SelectedStorageTransferType.TransferType),
                            StatusTextExtensions.ToStorageType(SelectedDevice.SelectedStorageTransferType.TransferType)));
                }
                else if (_currentDevice.SelectedStorageTransferType.TransferType != StorageTransferType.Bouth
                    && SelectedDevice.SelectedStorageTransferType.TransferType == StorageTransferType.Bouth)
                {
                    transferTypesArray.Add(
                        new Tuple<StorageType, StorageType>(
                            StorageType.Internal,
                            StatusTextExtensions.ToStorageType(_currentDevice.SelectedStorageTransferType.TransferType)));

                    transferTypesArray.Add(
                        new Tuple<StorageType, StorageType>(
                            StorageType.External,
                            StatusTextExtensions.ToStorageType(_currentDevice.SelectedStorageTransferType.TransferType)));
                }
                else if (_currentDevice.SelectedStorageTransferType.TransferType == StorageTransferType.Bouth
                    && SelectedDevice.SelectedStorageTransferType.TransferType == StorageTransferType.Bouth)
                {
                    transferTypesArray.Add(new Tuple<StorageType, StorageType>(StorageType.Internal, StorageType.Internal));
                    transferTypesArray.Add(new Tuple<StorageType, StorageType>(StorageType.External, StorageType.External));
                }
                else
                {
                    return;
                }
                var currentEventArgs = new TransferRequestEventArgs(SelectedDevice, _currentDevice, GetAllSelectedTransferTypes(), transferTypesArray.ToArray());
                // The popup is made and hooked before the event is raised, so it is in place when
                // listeners react to StartTransferEvent.
                InitTransferDataPopupViewModel(currentEventArgs);
                StartTransferEvent?.Invoke(this, currentEventArgs);
            }
            else
            {
                await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
                {
                    Title = Localization.Message,
                    Message = Localization.PleaseConnectSecondDevice
                });
            }
        }

        /// <summary>
        /// Only a hide closes the popup; a visibility change to shown is ignored.
        /// </summary>
        void HandleCloseTransferDataPopupViewModel(object sender, VisibilityEventArgs args)
        {
            if (!args.IsVisible) HandleCloseTransferDataPopupViewModel();
        }

        void HandlePopupProcessChangedEvent(object sender, VisibilityEventArgs args)
        {
            ProcessChangedEvent?.Invoke(sender, args);
        }

        void SelectAllTransferButtons(object executeParam)
        {
            // Sets every data-kind button to checked; UnselectAllTransferButtons below clears them
            // all, the same as ClearAllTransferSelections.
            TransferButtons.ForEach(transferButton => transferButton.IsChecked = true);
        }

        void UnselectAllTransferButtons(object executeParam)
        {
            TransferButtons.ForEach(transferButton => transferButton.IsChecked = false);
        }

        /// <summary>
        /// Hands the page over to the selected device: closes its market control if needed, opens
        /// its transfer page aimed at this device and clicks it. Without a selection nothing
        /// happens.
        /// </summary>
        void SwapDevices(object executeParam)
        {
            if (SelectedDevice != null)
            {
                SelectedDevice.DeviceMarketControlViewModel.CloseCurrentControlIfNeed();
                SelectedDevice.OpenTransferPage(_currentDevice);
                SelectedDevice.Click(null);
            }
        }

        /// <summary>
        /// Fills an empty selection with the first other device, which may stay null if there is
        /// none. If a device is already selected, only the list binding is refreshed.
        /// </summary>
        void ConnectedDevicesChangedHendler(object sender, EventArgs args)
        {
            if (SelectedDevice == null)
            {
                SelectedDevice = AllDevicesWithoutCurrent.FirstOrDefault();
            }
            else
            {
                OnPropertyChanged(nameof(AllDevicesWithoutCurrent));
            }
        }

        /// <summary>
        /// Every CurrentDevice property reads straight from the device, so a status change raises
        /// change notification for each of them.
        /// </summary>
        void HandleDeviceStatusChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(CurrentDeviceSelectedTransferStorage));
            OnPropertyChanged(nameof(CurrentDeviceStorages));
            OnPropertyChanged(nameof(CurrentDeviceStorageTypeCanSelect));
            OnPropertyChanged(nameof(CurrentDeviceStoragesVisible));
            OnPropertyChanged(nameof(CurrentDeviceMemoryDescriptionName));
        }

        /// <summary>
        /// Raised by the selected device, so both the device list and the selection are refreshed.
        /// </summary>
        void HandleSelectedDeviceStatusChanged(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AllDevicesWithoutCurrent));
            OnPropertyChanged(nameof(SelectedDevice));
        }

        /// <summary>
        /// Matches buttons by data kind, not by position, and copies each match's check state.
        /// Kinds missing from the source list keep their current state.
        /// </summary>
        void CopyTransferButtonsCheckState(List<TransferDataButtonViewModel> selectedDeviceTransferButtons)
        {
            foreach (var selectedDeviceTransferButton in selectedDeviceTransferButtons)
            {
                foreach (var currentDeviceTransferButton in TransferButtons)
                {
                    if (currentDeviceTransferButton.DeviceDataType == selectedDeviceTransferButton.DeviceDataType)
                    {
                        currentDeviceTransferButton.IsChecked = selectedDeviceTransferButton.IsChecked;
                    }
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a handler on each call; Dispose calls the matching Unsubscribe.
        /// </summary>
        public void SubscribeForDevicesChangedEvent()
        {
            ServiceLocator.MainApplicationViewModel.ConnectedDevicesListChanged += ConnectedDevicesChangedHendler;
        }

        public void UnsubscribeForDevicesChangedEvent()
        {
            ServiceLocator.MainApplicationViewModel.ConnectedDevicesListChanged -= ConnectedDevicesChangedHendler;
        }

        /// <summary>
        /// Listens to this page's own device so its storage properties refresh; Dispose removes the
        /// handler.
        /// </summary>
        public void SubscribeForDeviceChangeStatusEvent()
        {
            _currentDevice.StatusWasChanged += HandleDeviceStatusChangedEvent;
        }
        public void UnsubscribeForDeviceChangeStatusEvent()
        {
            _currentDevice.StatusWasChanged -= HandleDeviceStatusChangedEvent;
        }

        /// <summary>
        /// If no other device has this id, the first other device is chosen, or none. The check
        /// states are then copied from the selected device's own transfer page, so this page shows
        /// the same selection.
        /// </summary>
        public void SelectDeviceByAndroidId(string androidId)
        {
            var currentDevices = AllDevicesWithoutCurrent;
            var foundDevice = currentDevices.FirstOrDefault(device => device.AndroidId == androidId);
            SelectedDevice = foundDevice ?? currentDevices.FirstOrDefault();
            if (SelectedDevice != null)
                CopyTransferButtonsCheckState(SelectedDevice.TransferProcessViewModel.TransferButtons);
        }

        #endregion

        /// <summary>
        /// Tears down in this order: base cleanup, both outside subscriptions, any open popup
        /// (which also clears the checks), and finally the status handler on the selected device.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            UnsubscribeForDevicesChangedEvent();
            UnsubscribeForDeviceChangeStatusEvent();
            HandleCloseTransferDataPopupViewModel();
            if (SelectedDevice != null)
                SelectedDevice.StatusWasChanged -= HandleSelectedDeviceStatusChanged;

        }
    }
}
