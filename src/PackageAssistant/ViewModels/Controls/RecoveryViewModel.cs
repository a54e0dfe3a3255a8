/*
 * Lets the user pick a .PaZip backup, scans it in the background to find which data kinds it
 * holds, and restores the checked kinds to one Android device. ChooseFileAndScanAsync fills
 * DataButtons and _backup from the scan result. StartRecovery runs its checks, builds a
 * RecoveryDataViewModel and hands over to StartRecoveryProcessAsync, which streams the zip entries
 * to the device or recovery managers. The scan reports progress back into this object through the
 * IProgressReporter and IProcessReporter members. The device's StatusWasChanged event keeps the
 * storage properties refreshed until Dispose detaches it.
 */
using App;
using ICSharpCode.SharpZipLib.Zip;
using MVVMBase.Commands;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Base;
using PackageAssistant.ViewModels.Pages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Forms;

namespace PackageAssistant.ViewModels.Controls
{
	/// <summary>
	/// ViewModel для экрана с подготовкой резервной копии для выбранного устройства
	/// </summary>
	public partial class RecoveryViewModel : TinyBasePopupViewModel, IProcessReporter, IProgressReporter
	{
		#region Fields
		/// <summary>
		/// Taken from ServiceLocator once in the constructor; used both for scanning the backup and
		/// for restoring media and applications.
		/// </summary>
		private readonly IRecoveryManager _recoveryManager;
		private readonly AndroidDevice _currentDevice;

		private string _backupFilePath;
		private bool _backupIsScanning;
		private long _backupScanProgressPercent;
		/// <summary>
		/// Scan result of the current file; set only after a successful scan and reset to null when
		/// a new scan starts. Media and application restore read their file lists from it.
		/// </summary>
		private BackupSummary _backup;
		private RecoveryDataViewModel _recoveryDataViewModel;
		/// <summary>
		/// Replaced before each scan, because a cancelled source cannot be reset; CancelBackupScan
		/// cancels whichever instance is current.
		/// </summary>
		private CancellationTokenSource _recoveryScanCancellationTokenSource;
		#endregion

		/// <summary>
		/// Конструктор ViewModel для экрана с подготовкой резервной копии для выбранного устройства
		/// </summary>
		/// <param name="currentDevice">Выбранное устройство</param>
		public RecoveryViewModel(AndroidDevice currentDevice)
		{
			_recoveryManager = ServiceLocator.RecoveryManager;
			_currentDevice = currentDevice;
			// This subscription holds a reference to the view model from the device, so Dispose
			// must remove it.
			_currentDevice.StatusWasChanged += HandleDeviceStatusChangedEvent;
			_recoveryScanCancellationTokenSource = new CancellationTokenSource();

			DataButtons = new ObservableCollection<TransferDataButtonViewModel>();

			ChooseFileCommand = new MvvmCommand(async (executeParam) => await ChooseFileAndScanAsync(executeParam));
			SelectAllDataButtonsCommand = new MvvmCommand(SelectAllDataButtons);
			UnselectAllDataButtonsCommand = new MvvmCommand(UnselectAllDataButtons);
			CancelBackupScanCommand = new MvvmCommand(CancelBackupScan);

			StartRecoveryCommand = new MvvmCommand(StartRecovery);
		}

		#region Properties

		/// <summary>
		/// Команда - /Выбрать файл и начать сканирование/
		/// </summary>
		public ICommand ChooseFileCommand { get; set; }

		/// <summary>
		/// Команда - Выделить все кнопки без Отметок
		/// </summary>
		public ICommand SelectAllDataButtonsCommand { get; set; }

		/// <summary>
		/// Команда - Снять выделение со всех кнопок
		/// </summary>
		public ICommand UnselectAllDataButtonsCommand { get; set; }

		/// <summary>
		/// Команда - отменить Сканирование
		/// </summary>
		public ICommand CancelBackupScanCommand { get; set; }

		/// <summary>
		/// Команда - Начать восстановление
		/// </summary>
		public ICommand StartRecoveryCommand { get; set; }

		/// <summary>
		/// Путь к файлу бекапа
		/// </summary>
		public string BackupFilePath
		{
			get { return _backupFilePath; }
			set
			{
				_backupFilePath = value;
				OnPropertyChanged(nameof(BackupFilePath));
			}
		}

		/// <summary>
		/// Флаг статуса сканирования файла бекапа
		/// </summary>
		public bool BackupIsScaning
		{
			get { return _backupIsScanning; }
			set
			{
				_backupIsScanning = value;
				OnPropertyChanged(nameof(BackupIsScaning));
			}
		}

		/// <summary>
		/// Процент сканирования файла бекапа
		/// </summary>
		public long BackupScanProgressPercent
		{
			get { return _backupScanProgressPercent; }
			set
			{
				_backupScanProgressPercent = value;
				OnPropertyChanged(nameof(BackupScanProgressPercent));
			}
		}

		/// <summary>
		/// Свойство, указывающее на надобность видимости контролов для выделения/снятия всех кнопок. Определяется доступностью элементов для резервного копирования
		/// </summary>
		public bool IsSelectUnselectAllDataButtonsVisible => DataButtons.Count > 0;

		/// <summary>
		/// Свойство, определяющее необходимость восстановления приложений в индивидуальном режиме
		/// </summary>
		public bool IsCustomInstallation { get; set; }

		/// <summary>
		/// Список доступных для выбора кнопок
		/// </summary>
		public ObservableCollection<TransferDataButtonViewModel> DataButtons { get; set; }

		/// <summary>
		/// Модель данных для процесса восстановления данных
		/// </summary>
		public RecoveryDataViewModel RecoveryDataViewModel
		{
			get { return _recoveryDataViewModel; }
			set
			{
				_recoveryDataViewModel = value;
				// Setting the property to null raises no change notification, so the view keeps
				// its last binding until a new instance is assigned.
				if (_recoveryDataViewModel != null)
					OnPropertyChanged(nameof(RecoveryDataViewModel));
			}
		}

		/// <summary>
		/// Получить название хранилища
		/// </summary>
		public string CurrentDeviceMemoryDescriptionName => _currentDevice.MemoryDescriptionName;

		/// <summary>
		/// Получить список доступных хранилищ для устройства
		/// </summary>
		public List<LocalizedStorageTransferType> CurrentDeviceStorages => _currentDevice.StorageTypesForTransfer;

		/// <summary>
		/// Получить/Назначить выбранное устройству хранилище
		/// </summary>
		public LocalizedStorageTransferType CurrentDeviceSelectedTransferStorage
		{
			get => _currentDevice.SelectedStorageTransferType;
			set
			{
				// Null values from the view are ignored, so the device always keeps its last
				// non-null storage choice.
				if (value != null)
					_currentDevice.SelectedStorageTransferType = value;
			}
		}

		/// <summary>
		/// Получить статус, можно ли выбирать хранилище для устройства
		/// </summary>
		public bool CurrentDeviceStorageTypeCanSelect => CurrentDeviceStorages.Count > 1;

		/// <summary>
		/// Получить статус, виден ли выбор хранилища для устройства
		/// </summary>
		public bool CurrentDeviceStoragesVisible => CurrentDeviceStorages.Count > 0;
		#endregion

		#region Methods
		/// <summary>
		/// Асинхронный метод для выбора файла и его сканирования
		/// </summary>
		/// <returns></returns>
		private async Task ChooseFileAndScanAsync(object executeParam)
		{
			OpenFileDialog fileDialog = new OpenFileDialog();
			fileDialog.AddExtension = true;
			fileDialog.DefaultExt = "PaZip";
			fileDialog.Filter =
				"Backup Files (.PaZip)|*.PaZip"; // Filter files by extension
			fileDialog.FilterIndex = 1;

			// Show open file dialog box
			DialogResult dialogResult = fileDialog.ShowDialog();

			// Process open file dialog box results
			if (dialogResult == DialogResult.OK)
			{
				BackupFilePath = fileDialog.FileName;
			}

			// When the dialog is cancelled, BackupFilePath keeps the previously chosen file and no
			// new scan starts.
			if (dialogResult != DialogResult.OK || string.IsNullOrEmpty(BackupFilePath))
			{
				// No file was chosen or dialog box was closed, so return
				return;
			}

			try
			{
				// show Cancel button for backup scanning
				BackupIsScaning = true;

				// The old source is disposed before the new one is created, so a cancel request
				// made for an earlier scan cannot stop this one.
				_recoveryScanCancellationTokenSource.Dispose();
				_recoveryScanCancellationTokenSource = new CancellationTokenSource();

				// Old buttons and the old result are cleared before scanning, so a failed scan
				// leaves no selectable data from the previous file.
				DataButtons.Clear();
				_backup = null;
				OnPropertyChanged(nameof(IsSelectUnselectAllDataButtonsVisible));

				// Task.Run unwraps the returned task, so the await completes when the scan itself
				// finishes; passing this makes the scan's progress calls land in SetStatus.
				var scanResult = await Task.Run(() => _recoveryManager.ScanBackupAsync(BackupFilePath, _recoveryScanCancellationTokenSource.Token, 0, this));

				// An empty message is treated as success; otherwise no buttons are added and
				// _backup stays null.
				if (scanResult.IsMessageEmpty)
				{
					var backupAppsInfo = scanResult.Data.BackupAppsInfo;
					var mediaFiles = scanResult.Data.MediaFiles;
					var dataTypes = scanResult.Data.DataTypes;

					// Buttons are added in a fixed order, and this order is what the user sees and
					// what GetAllSelectedDataTypes keeps for types other than SMS. Media kinds
					// need at least one listed file, and applications need a positive AppCount.
					if (dataTypes.Contains(DeviceDataType.ViberWhatsApp))
					{
						AddDataButton(DeviceDataType.ViberWhatsApp);
					}

					if (mediaFiles.ContainsKey(DeviceDataType.Audio) && mediaFiles[DeviceDataType.Audio].Count > 0)
					{
						AddDataButton(DeviceDataType.Audio);
					}

					if (mediaFiles.ContainsKey(DeviceDataType.Video) && mediaFiles[DeviceDataType.Video].Count > 0)
					{
						AddDataButton(DeviceDataType.Video);
					}

					if (mediaFiles.ContainsKey(DeviceDataType.Photo) && mediaFiles[DeviceDataType.Photo].Count > 0)
					{
						AddDataButton(DeviceDataType.Photo);
					}

					if (backupAppsInfo.AppCount > 0)
					{
						AddDataButton(DeviceDataType.Applications);
					}

					if (dataTypes.Contains(DeviceDataType.CallHistory))
					{
						AddDataButton(DeviceDataType.CallHistory);
					}

					if (dataTypes.Contains(DeviceDataType.Contacts))
					{
						AddDataButton(DeviceDataType.Contacts);
					}

					if (dataTypes.Contains(DeviceDataType.SMS))
					{
						AddDataButton(DeviceDataType.SMS);
					}

					if (DataButtons.Count > 0)
					{
						OnPropertyChanged(nameof(IsSelectUnselectAllDataButtonsVisible));
					}

					// Assigned after the buttons exist, so any button the user can check belongs
					// to a scan whose data is stored here.
					_backup = scanResult.Data;
				}
			}
			finally
			{
				// Runs on success, failure and cancellation alike, hiding the Cancel button and
				// resetting the progress bar to zero.
				BackupIsScaning = false;
				BackupScanProgressPercent = 0;
			}
		}

		/// <summary>
		/// Отменить сканирование
		/// </summary>
		/// <param name="executeParam"></param>
		private async void CancelBackupScan(object executeParam)
		{
			// Cancellation is requested only after the user confirms; the running scan sees it
			// through the token passed to ScanBackupAsync.
			var confirmResult = await ConfirmationDialogs.ConfirmCancelProcess();

			if (confirmResult.YesButtonWasClicked)
			{
				_recoveryScanCancellationTokenSource.Cancel();
			}
		}

		/// <summary>
		/// Начать восстановление
		/// </summary>
		/// <param name="executeParam"></param>
		private async void StartRecovery(object executeParam)
		{
			// Checks run in this order and each failure shows its own dialog and stops. The
			// verify-apps error is the only one the user can choose to continue past.
			if (_currentDevice.HaveAccessToDevice == false)
			{
				await DialogPresenter.ShowTitledInfoBox(_currentDevice.Serial);
				return;
			}
			else if (string.IsNullOrEmpty(BackupFilePath))
			{
				await DialogPresenter.ShowLoadDataDialog();
				return;
			}
			else if (File.Exists(BackupFilePath) == false)
			{
				await DialogPresenter.ShowSelectedFileMissing();
				return;
			}
			else if (_currentDevice.SelectedStorageTransferType == null || _currentDevice.DeviceIsReadyForWork == false)
			{
				await DialogPresenter.ShowDevicesNotReady();
				return;
			}
			else if (_currentDevice.ChangeVerifyAppsOverUSBDisableMessageHaveError)
			{
				var installResult = await ErrorDialogBuilder.ShowDataTransferErrorAsync(_currentDevice.Name, true);
				if (!installResult.ContinueButtonWasClicked)
				{
					return;
				}
			}

			// An empty selection only shows a hint, so no RecoveryDataViewModel is created in that
			// case.
			var selectedDataTypes = GetAllSelectedDataTypes();
			if (selectedDataTypes.Length == 0)
			{
				await DialogPresenter.ShowTransferItemCheck();
			}
			else
			{
				InitRecoveryDataViewModel();
				await StartRecoveryProcessAsync();
			}
		}

		protected override void CloseControl(object executeParam)
		{
			// Resets the path and buttons so the popup opens empty next time, then lets the base
			// class close it.
			BackupFilePath = null;
			DataButtons.Clear();
			OnPropertyChanged(nameof(IsSelectUnselectAllDataButtonsVisible));
			base.CloseControl(executeParam);
		}

		/// <summary>
		/// Получить массив всех выбранных для восстановления/создания данных
		/// </summary>
		/// <returns></returns>
		private DeviceDataType[] GetAllSelectedDataTypes()
		{
			// OrderBy on a bool key puts false before true, so SMS sorts first. The sort is
			// stable, so the rest keep button order: checked Audio, SMS, Contacts gives SMS,
			// Audio, Contacts.
			return DataButtons
				.Where(button => button.IsChecked == true)
				.Select(button => button.DeviceDataType)
				.OrderBy(deviceDataType => deviceDataType != DeviceDataType.SMS)
				.ToArray();
		}

		private void InitRecoveryDataViewModel()
		{
			// The selection is read again here, so the recovery view lists exactly the types
			// checked at the moment recovery starts.
			RecoveryDataViewModel = new RecoveryDataViewModel(_currentDevice, GetAllSelectedDataTypes());
			RecoveryDataViewModel.ChangeControlVisible += HandleCloseRecoveryDataViewModel;
		}

		private void HandleCloseReciveryDataViewModel()
		{
			if (RecoveryDataViewModel != null)
			{
				RecoveryDataViewModel.ChangeControlVisible -= HandleCloseRecoveryDataViewModel;
				// The view model is disposed only when its token was not cancelled; in both cases
				// the reference is cleared.
				if (!RecoveryDataViewModel.GetCancellationToken().IsCancellationRequested)
				{
					RecoveryDataViewModel.Dispose();
				}
				RecoveryDataViewModel = null;
			}
		}

		/// <summary>
		/// Only a change to hidden triggers cleanup; becoming visible is ignored.
		/// </summary>
		private void HandleCloseRecoveryDataViewModel(object sender, VisibilityEventArgs args)
		{
			if (!args.IsVisible)
			{
				HandleCloseReciveryDataViewModel();
			}
		}

		/// <summary>
		/// Re-raises every device-derived property, because any status change can alter the storage
		/// list, the selection or the memory name.
		/// </summary>
		private void HandleDeviceStatusChangedEvent(object sender, EventArgs args)
		{
			OnPropertyChanged(nameof(CurrentDeviceSelectedTransferStorage));
			OnPropertyChanged(nameof(CurrentDeviceStorages));
			OnPropertyChanged(nameof(CurrentDeviceStorageTypeCanSelect));
			OnPropertyChanged(nameof(CurrentDeviceStoragesVisible));
			OnPropertyChanged(nameof(CurrentDeviceMemoryDescriptionName));
		}

		private async Task StartRecoveryProcessAsync()
		{
			IDeviceManager deviceManager = ServiceLocator.DeviceManager;
			ILoggingManager loggingManager = ServiceLocator.LoggingManager;
			// ConfigureAwait(false) lets the rest of the method continue without the captured UI
			// context.
			await Task.Delay(1).ConfigureAwait(false);
			loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "Start recovery data", _currentDevice.Name);
			// Analytics are sent on a separate started task that is not awaited, so the restore
			// does not wait for them.
			new Task(() =>
			{
				ServiceLocator.AnalyticsManager.SendEventItem(AnalyticsEventTypeApiModel.RESTOREDATA, null);
			}).Start();
			// Kept in a local because the close handler can set the property to null while the
			// restore is still running.
			var recoveryDataViewModel = RecoveryDataViewModel;
			recoveryDataViewModel.HandleStartRecoveryEvent();

			var cancellationToken = recoveryDataViewModel.GetCancellationToken();
			var selectedDataTypes = GetAllSelectedDataTypes();

			var processedDataTypes = new HashSet<DeviceDataType>();

			try
			{
				// Device preparation runs only when isNeedToInstallPAHelper is true; if it runs
				// and the first result is false, an error is shown and the method returns. The
				// finally block still completes the transfer in that case.
				if (!(!isNeedToInstallPAHelper() || (await deviceManager.PrepareTransferDataParallelAsync(recoveryDataViewModel, recoveryDataViewModel.GetCancellationToken(), new[] { new Tuple<AndroidDevice, IProcessReporter>(_currentDevice, null) })).First()))
				{
					if (_currentDevice.ThisIsXiaomi)
					{
						await ErrorDialogBuilder.ShowPreparationErrorAsync(_currentDevice.Name);
					}
					else if (!cancellationToken.IsCancellationRequested)
					{
						await DialogPresenter.ShowPreparationDeviceError();
					}
					return;
				}
				loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "Device prepared", _currentDevice.Name);

				if (ServiceLocator.SettingManager.GlobalSettings.AllowMarketingOffers && ServiceLocator.MarketingManager.GetMarketingOffers().Any())
				{
					// Not awaited, so the prompt does not block the restore.
					DialogPresenter.ShowEarnMoneyPrompt(_currentDevice, 2000);
				}

				using (FileStream fs = File.OpenRead(BackupFilePath))
				{
					using (var zipInputStream = new ZipInputStream(fs))
					{
						// The password must be set before the first GetNextEntry; it is derived
						// from the backup path by CodeGenerator with AppConfig.HashLength.
						zipInputStream.Password = CodeGenerator.GenerateCode(BackupFilePath, AppConfig.HashLength);
						ZipEntry zipEntry;
						while ((zipEntry = zipInputStream.GetNextEntry()) != null)
						{
							// Entry names are Base64 encoded. After decoding, the part before the
							// first directory separator picks the data type; a name with no
							// separator is parsed whole, so a decoded "Photo\a.jpg" is parsed from
							// "Photo".
							string containsDirectoryName = Base64Helper.DecodeBase64(zipEntry.Name);
							var dataType = containsDirectoryName.Contains(Path.DirectorySeparatorChar)
								? StatusTextExtensions.ParseDeviceDataType(containsDirectoryName.Substring(0, containsDirectoryName.IndexOf(Path.DirectorySeparatorChar)))
								: StatusTextExtensions.ParseDeviceDataType(containsDirectoryName);

							// Each selected type is handled once, at its first matching entry;
							// later entries of the same type are skipped here.
							if (selectedDataTypes.Contains(dataType) && !processedDataTypes.Contains(dataType))
							{
								DataItemProgress progress = recoveryDataViewModel.GetDataItemBy(dataType);

								switch (dataType)
								{
									case DeviceDataType.Contacts:
										// The reader consumes the rest of the current zip entry,
										// so the text passed on is that entry's full content.
										string contacts = new StreamReader(zipInputStream).ReadToEnd();
										await deviceManager.SetContactsAsync(_currentDevice, contacts, cancellationToken, progress);
										break;
									case DeviceDataType.CallHistory:
										string callLogs = new StreamReader(zipInputStream).ReadToEnd();
										await deviceManager.SetCallHistoryAsync(_currentDevice, callLogs, cancellationToken, progress);
										break;
									case DeviceDataType.SMS:
										string sms = new StreamReader(zipInputStream).ReadToEnd();
										await deviceManager.SetSMSAsync(_currentDevice, sms, cancellationToken, progress);
										break;
									case DeviceDataType.Video:
									case DeviceDataType.Audio:
									case DeviceDataType.Photo:
										// The media list comes from the scan stored in _backup, so
										// it matches the file that was scanned.
										await _recoveryManager.RecoverMediaFiles(zipInputStream, zipEntry, _backup.MediaFiles[dataType], _currentDevice, cancellationToken, progress);
										break;
									case DeviceDataType.Applications:
										await _recoveryManager.RecoverApplications(zipInputStream, zipEntry, _backup.BackupAppsInfo, _currentDevice, cancellationToken, progress);
										break;
									default:
										// Types with no restore branch, such as ViberWhatsApp, are
										// not marked processed and pass on to the next entry.
										continue;
								}

								processedDataTypes.Add(dataType);
							}
						}
					}
				}
			}
			catch (OperationCanceledException)
			{
				loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "Cancel recovery files", _currentDevice.Name);
			}
			finally
			{
				loggingManager.WriteLogLocalForDevice(_currentDevice.Serial, "End Recovery Data", _currentDevice.Name);
				// Always called, even if preparation was skipped or failed, so the device is
				// released from transfer mode.
				await deviceManager.CompleteTransferDataParallelAsync(new[] { new Tuple<AndroidDevice, IProcessReporter>(_currentDevice, null) });
				recoveryDataViewModel.HandleEndRecoveryEvent();
			}

			return;
		}

		/// <summary>
		/// Метод, проверяющий, необходимо ли на устройство установить PA Helper 
		/// </summary>
		/// <returns>True - необходимо, False - не нужно</returns>
		private bool isNeedToInstallPAHelper()
		{
			DeviceDataType[] selectedDataTypes = GetAllSelectedDataTypes();

			// Only these four types need the helper; media and applications are restored without
			// device preparation.
			return selectedDataTypes.Contains(DeviceDataType.SMS) || selectedDataTypes.Contains(DeviceDataType.CallHistory) ||
					  selectedDataTypes.Contains(DeviceDataType.Contacts) ||
					  selectedDataTypes.Contains(DeviceDataType.ViberWhatsApp);
		}

		/// <summary>
		/// Установить статус
		/// </summary>
		/// <param name="progress"></param>
		public void SetStatus(string progress)
		{
			// Used when the scan reports its progress as a percentage in text form.
			BackupScanProgressPercent = long.Parse(progress);
		}

		/// <summary>
		/// Отправить оповещение
		/// </summary>
		/// <param name="notification"></param>
		public void SendNotification(string notification)
		{
		}

		/// <summary>
		/// Начать процесс
		/// </summary>
		/// <param name="allCount"></param>
		public void StartProcess(long allCount)
		{
		}

		/// <summary>
		/// Установить статус
		/// </summary>
		/// <param name="count"></param>
		/// <param name="all"></param>
		/// <param name="success"></param>
		public void SetStatus(long count, long all, long success)
		{
			// Multiplying before dividing keeps integer precision: count 3 of all 12 gives 300 /
			// 12 = 25.
			BackupScanProgressPercent = 100 * count / all;
		}

		/// <summary>
		/// Завершить процесс
		/// </summary>
		/// <param name="result"></param>
		public void CompleteProcess(bool result)
		{
		}

		public override void Dispose()
		{
			// Disposes the current scan source and detaches from the device event before the base
			// class cleans up.
			_recoveryScanCancellationTokenSource.Dispose();
			_currentDevice.StatusWasChanged -= HandleDeviceStatusChangedEvent;
			base.Dispose();
		}

		/// <summary>
		/// Changes only the check state of buttons that already exist; the set of buttons comes
		/// from the last scan.
		/// </summary>
		private void SelectAllDataButtons(object executeParam)
		{
			foreach (var dataButton in DataButtons)
				dataButton.IsChecked = true;
		}

		private void UnselectAllDataButtons(object executeParam)
		{
			foreach (var dataButton in DataButtons)
				dataButton.IsChecked = false;
		}

		/// <summary>
		/// Each button wraps a single data type; GetAllSelectedDataTypes later reads back that type
		/// from every checked button.
		/// </summary>
		private void AddDataButton(DeviceDataType dataType)
		{
			DataButtons.Add(new TransferDataButtonViewModel(dataType));
		}

		#endregion
	}
}
