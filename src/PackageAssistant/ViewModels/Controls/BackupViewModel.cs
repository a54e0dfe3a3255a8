/*
 * Backs up the data kinds the user ticks on one Android device into a single password-protected
 * zip file in a folder the user picks. Commands set the folder and tick the data buttons.
 * StartBackup checks the device, the selection and the folder, then creates a BackupDataViewModel
 * to show progress and runs StartBackupProcessAsync. That method prepares the device, streams each
 * chosen data type into the zip through the backup manager, and removes the partial file on
 * cancellation or I/O failure. The child view model's hide event tears it down, and device status
 * changes re-announce the storage properties, which read the device directly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Forms;
using MVVMBase.Commands;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Linq;
using App;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Pages;
using PackageAssistant.Data.Enums;
using PackageAssistant.Api.Models;

namespace PackageAssistant.ViewModels.Controls
{
    public class BackupViewModel : TinyBasePopupViewModel
    {
        /// <summary>
        /// Device this popup works on; its StatusWasChanged subscription is added in the
        /// constructor and removed in Dispose.
        /// </summary>
        private readonly AndroidDevice                  _currentDevice;
        private          string                         _backupFolderPath;
        /// <summary>
        /// Progress popup for the current run; set by InitBackupDataViewModel and set to null when
        /// that popup is hidden.
        /// </summary>
        private          BackupDataViewModel _backupDataViewModel;

        public BackupViewModel(AndroidDevice device) : base()
        {
            _currentDevice                   =   device;
            // The device keeps a reference to this view model through this handler until Dispose
            // unsubscribes it.
            _currentDevice.StatusWasChanged += HandleDeviceStatusChangedEvent;
            // Fixed set of seven buttons. Their order here is the order the backups run in, except
            // that SMS is moved to the front by GetAllSelectedDataTypes.
            DataButtons = new List<TransferDataButtonViewModel>
            {
                new TransferDataButtonViewModel(DeviceDataType.Contacts),
                new TransferDataButtonViewModel(DeviceDataType.CallHistory),
                new TransferDataButtonViewModel(DeviceDataType.SMS),
                new TransferDataButtonViewModel(DeviceDataType.Video),
                new TransferDataButtonViewModel(DeviceDataType.Audio),
                new TransferDataButtonViewModel(DeviceDataType.Photo),
                new TransferDataButtonViewModel(DeviceDataType.Applications)
            };

            ChooseFolderCommand              =   new MvvmCommand(ChooseFolder);
            SelectAllDataButtonsCommand      =   new MvvmCommand(SelectAllDataButtons);
            UnselectAllDataButtonsCommand    =   new MvvmCommand(UnselectAllDataButtons);
            StartBackupCommand               =   new MvvmCommand(StartBackup);
        }

        #region Commands

        public ICommand ChooseFolderCommand { get; set; }
        public ICommand SelectAllDataButtonsCommand { get; set; }
        public ICommand UnselectAllDataButtonsCommand { get; set; }

        public ICommand StartBackupCommand { get; set; }
        public string BackupFolderPath
        {
            get
            {
                return _backupFolderPath;
            }
            set
            {
                _backupFolderPath = value;
                OnPropertyChanged("BackupFolderPath");
            }
        }

        public List<TransferDataButtonViewModel> DataButtons { get; set; }

        public BackupDataViewModel BackupDataViewModel
        {
            get
            {
                return _backupDataViewModel;
            }
            set
            {
                _backupDataViewModel = value;
                // Property change is raised only for non-null assignments; assigning null just
                // clears the field.
                if (_backupDataViewModel != null)
                {
                    OnPropertyChanged("BackupDataViewModel");
                }
            }
        }

        public string CurrentDeviceMemoryDescriptionName
        {
            get
            {
                return _currentDevice.MemoryDescriptionName;
            }
        }

        public List<LocalizedStorageTransferType> CurrentDeviceStorages
        {
            get
            {
                return _currentDevice.StorageTypesForTransfer;
            }
        }

        public LocalizedStorageTransferType CurrentDeviceSelectedTransferStorage
        {
            get
            {
                return _currentDevice.SelectedStorageTransferType;
            }
            set
            {
                // Null coming from the binding is ignored, so the device keeps its previous
                // storage selection.
                if (value != null)
                {
                    _currentDevice.SelectedStorageTransferType = value;
                }
            }
        }

        public bool CurrentDeviceStorageTypeCanSelect
        {
            get
            {
                // Storage choice is offered only when there are at least two storages; with one it
                // is shown but cannot be changed (see CurrentDeviceStoragesVisible).
                return CurrentDeviceStorages.Count > 1;
            }
        }

        public bool CurrentDeviceStoragesVisible
        {
            get
            {
                return CurrentDeviceStorages.Count > 0;
            }
        }

        #endregion

        private void ChooseFolder(object executeParam)
        {
            // The dialog is modal and blocks the calling thread; the path changes only when the
            // user confirms.
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    BackupFolderPath = dialog.SelectedPath;
                }
            }
        }

        private void SelectAllDataButtons(object executeParam)
        {
            DataButtons.ForEach(dataButton => { dataButton.IsChecked = true; });
        }

        private void UnselectAllDataButtons(object executeParam)
        {
            DataButtons.ForEach(dataButton => { dataButton.IsChecked = false; });
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one dialog is shown
        /// per attempt: device access, at least one data type, a folder chosen, the folder still
        /// exists, then the verify-apps warning.
        /// </summary>
        private async void StartBackup(object executeParam)
        {
            if (!_currentDevice.HaveAccessToDevice)
            {
                await DialogPresenter.ShowTitledInfoBox(_currentDevice.Serial);
                return;
            }
            if (GetAllSelectedDataTypes().Length == 0)
            {
                await DialogPresenter.ShowTransferItemCheck();
                return;
            }

            if (string.IsNullOrEmpty(BackupFolderPath))
            {
                await DialogPresenter.ShowSaveDataDialog();
                return;
            }

            if (!Directory.Exists(BackupFolderPath))
            {
                await DialogPresenter.ShowSelectedFolderMissing();
                return;
            }

            // When this flag is set the user may still go on; only an explicit Continue lets the
            // backup start.
            if (_currentDevice.ChangeVerifyAppsOverUSBDisableMessageHaveError)
            {
                var result = await ErrorDialogBuilder.ShowDataTransferErrorAsync(_currentDevice.Name, true);
                if (!result.ContinueButtonWasClicked)
                {
                    return;
                }
            }

            // The child must exist before StartBackupProcessAsync runs, because that method reads
            // BackupDataViewModel straight away.
            InitBackupDataViewModel();
            await StartBackupProcessAsync();
        }

        /// <summary>
        /// Clears the folder and all ticks so the popup opens empty next time.
        /// </summary>
        protected override void CloseControl(object executeParam)
        {
            BackupFolderPath = null;
            UnselectAllDataButtons(executeParam);
            base.CloseControl(executeParam);
        }

        private DeviceDataType[] GetAllSelectedDataTypes()
        {
            // OrderBy on a bool puts false first and is stable, so SMS moves to the front and the
            // rest keep button order. For example, ticked Contacts, SMS and Photo gives SMS,
            // Contacts, Photo.
            return DataButtons.Where(button => button.IsChecked).Select(button => button.DeviceDataType)
                .OrderBy(deviceDataType => deviceDataType != DeviceDataType.SMS).ToArray();
        }

        private void InitBackupDataViewModel()
        {
            BackupDataViewModel = new BackupDataViewModel(_currentDevice, GetAllSelectedDataTypes());
            // Unsubscribed again in HandleCloseBackupDataViewModel, so each child has at most one
            // handler from this view model.
            BackupDataViewModel.ChangeControlVisible += HandleCloseBackupDataViewModel;
        }

        private void HandleCloseBackupDataViewModel()
        {
            if (BackupDataViewModel != null)
            {
                UnselectAllDataButtons(null);
                BackupDataViewModel.ChangeControlVisible -= HandleCloseBackupDataViewModel;

                // The child is disposed only when its token was not cancelled; after a cancel it
                // is just dropped here.
                if (!BackupDataViewModel.GetCancellationToken().IsCancellationRequested)
                {
                    BackupDataViewModel?.Dispose();
                }

                BackupDataViewModel = null;
            }
        }

        private void HandleCloseBackupDataViewModel(object sender, VisibilityEventArgs args)
        {
            // Only hide events start teardown; show events are ignored.
            if (!args.IsVisible)
            {
                HandleCloseBackupDataViewModel();
            }
        }

        private void HandleDeviceStatusChangedEvent(object sender, EventArgs args)
        {
            // These properties have no backing fields and read the device on each get, so each one
            // is re-announced after any device status change.
            OnPropertyChanged("CurrentDeviceSelectedTransferStorage");
            OnPropertyChanged("CurrentDeviceStorages");
            OnPropertyChanged("CurrentDeviceStorageTypeCanSelect");
            OnPropertyChanged("CurrentDeviceStoragesVisible");
            OnPropertyChanged("CurrentDeviceMemoryDescriptionName");
        }

        private async Task StartBackupProcessAsync()
        {
            // Awaiting an uncompleted delay with ConfigureAwait(false) makes the rest of this
            // method continue on a thread-pool thread rather than the caller's context.
            await Task.Delay(1).ConfigureAwait(false);

            IDeviceManager deviceManager = ServiceLocator.DeviceManager;
            IBackupManager backupManager = ServiceLocator.BackupManager;
            ILoggingManager loggingManager = ServiceLocator.LoggingManager;

            // The file name is built from the device name and the current time using the formats
            // in AppConfig. It also seeds the zip password below.
            var backupFileName = string.Format(AppConfig.BackupFileNameFormat,
                _currentDevice.Name, DateTime.Now.ToString(AppConfig.TimestampFormat));
            var backupFilePath = Path.Combine(BackupFolderPath, backupFileName);

            loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "Start backing up data", _currentDevice.Name);

            // Analytics is fire-and-forget: the task is started but never awaited, and its result
            // and exceptions are not observed here.
            new Task(() => ServiceLocator.AnalyticsManager.SendEventItem(AnalyticsEventTypeApiModel.BACKUPDATA, null)).Start();

            // Held in a local so that the close handler setting BackupDataViewModel to null during
            // the run does not affect this method.
            BackupDataViewModel popupViewModel = BackupDataViewModel;
            popupViewModel.HandleStartBackupEvent();

            // One token covers every awaited step below. An OperationCanceledException from any of
            // them lands in the first catch, which deletes the partial file.
            CancellationToken cancellationToken = popupViewModel.GetCancellationToken();

            try
            {
                var prepareResult = await deviceManager.PrepareTransferDataParallelAsync(popupViewModel, cancellationToken,
                    new[] { new Tuple<AndroidDevice, IProcessReporter>(_currentDevice, null) });

                // Only one device is passed in, so the first result is that device's result.
                if (!prepareResult.First())
                {
                    // Xiaomi devices always get their own preparation dialog, even after a cancel;
                    // other devices get the generic error only if the run was not cancelled. Both
                    // paths still go through finally.
                    if (_currentDevice.ThisIsXiaomi)
                    {
                        await ErrorDialogBuilder.ShowPreparationErrorAsync(_currentDevice.Name);
                        return;
                    }
                    if (!cancellationToken.IsCancellationRequested)
                        await DialogPresenter.ShowPreparationDeviceError();

                    return;
                }

                // Read again from the buttons at this point, so it reflects the ticks when
                // preparation finished.
                DeviceDataType[] dataTypesForBackup = GetAllSelectedDataTypes();
                loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "Selected data types for backup: " + string.Join(", ", dataTypesForBackup), _currentDevice.Name);

                if (ServiceLocator.SettingManager.GlobalSettings.AllowMarketingOffers && ServiceLocator.MarketingManager.GetMarketingOffers().Count != 0)
                {
                    // Not awaited; the prompt runs alongside the backup.
                    DialogPresenter.ShowEarnMoneyPrompt(_currentDevice, 2000);
                }

                // The zip stream is disposed before the file stream, so the zip is finished before
                // the file closes.
                using (FileStream fs = File.Create(backupFilePath))
                {
                    using (var zipOutputStream = new ZipOutputStream(fs))
                    {
                        // Password comes from CodeGenerator, using the backup file name and
                        // AppConfig.HashLength.
                        zipOutputStream.Password = CodeGenerator.GenerateCode(backupFileName, AppConfig.HashLength);

                        foreach (DeviceDataType dataType in dataTypesForBackup)
                        {
                            // Each data type reports progress to its own item in the popup.
                            DataItemProgress currentProcessInfoReceiver = popupViewModel.GetDataItemBy(dataType);

                            switch (dataType)
                            {
                                case DeviceDataType.Contacts:
                                    await backupManager.BackupContacts(_currentDevice, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;
                                case DeviceDataType.CallHistory:
                                    await backupManager.BackupCallHistory(_currentDevice, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;
                                case DeviceDataType.SMS:
                                    await backupManager.BackupSms(_currentDevice, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;
                                case DeviceDataType.Photo:
                                    await backupManager.BackupPhotos(_currentDevice, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;
                                case DeviceDataType.Video:
                                    await backupManager.BackupVideos(_currentDevice, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;
                                case DeviceDataType.Audio:
                                    await backupManager.BackupAudio(_currentDevice, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;
                                case DeviceDataType.Applications:
                                    // A null list means the installed apps could not be read. The
                                    // item is marked failed and the loop moves to the next type.
                                    List<InstalledApkPAHelperModel> installedApps = await deviceManager.GetDeviceInstalledApplicationsAsync(_currentDevice, cancellationToken);
                                    if (installedApps == null)
                                    {
                                        currentProcessInfoReceiver?.CompleteProcess(false);
                                        break;
                                    }

                                    popupViewModel.SetInstalledApksForUser(installedApps.ToArray());
                                    // Blocks this thread-pool thread until the user answers. The
                                    // IsChecked flags set in that step decide which apps are
                                    // backed up.
                                    popupViewModel.WaitForUserAnswer();

                                    List<InstalledApkPAHelperModel> selectedInstalledApks = installedApps.Where(installedApp => installedApp.IsChecked).ToList();

                                    await backupManager.BackupApplicationsAsync(_currentDevice, selectedInstalledApks, zipOutputStream, cancellationToken, currentProcessInfoReceiver);
                                    break;

                                // Not reached for the seven types in DataButtons.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "Cancel backup files", _currentDevice.Name);
                // A cancelled run leaves no partial zip behind.
                if (File.Exists(backupFilePath)) File.Delete(backupFilePath);
            }
            catch (IOException)
            {
                // Any IOException, including a full disk, deletes the partial file and is reported
                // as low memory.
                if (File.Exists(backupFilePath)) File.Delete(backupFilePath);
                await DialogPresenter.ShowLowMemory(_currentDevice.Name);
            }
            catch (UnauthorizedAccessException)
            {
                // Access errors show the save-location dialog; the file, if it was created, is
                // left in place.
                await DialogPresenter.ShowSaveDataDialog();
            }
            finally
            {
                // Runs after early returns as well as errors, so the device is always released and
                // the popup always receives its end event.
                loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "End backing up data", _currentDevice.Name);
                await deviceManager.CompleteTransferDataParallelAsync(new[] { new Tuple<AndroidDevice, IProcessReporter>(_currentDevice, null) });
                popupViewModel.HandleEndBackupEvent();
            }
        }

        public override void Dispose()
        {
            // Removes the subscription made in the constructor so the device no longer holds this
            // view model.
            _currentDevice.StatusWasChanged -= HandleDeviceStatusChangedEvent;
            base.Dispose();
        }
    }
}
