/*
 * Represents one Android device connected over adb as a bindable view model. It holds the device's
 * identity, storage and SIM details, keeps a dictionary of packages known to be installed, and
 * runs installs, uninstalls, backup restores and data transfers through a package manager and the
 * service locator's managers. Unknown details hold placeholders until
 * StartGettingDeviceInformation swaps them for empty values; StopGettingDeviceInformation restores
 * placeholders on whatever stayed empty. Two AutoResetEvents serialize work: one holds back
 * installs and analytics during information gathering, the other admits one PaHelper user at a
 * time.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using App;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Controls.Information;
using MVVMBase;
using MVVMBase.Commands;
using SharpAdbClient;
using SharpAdbClient.DeviceCommands;
using SharpAdbClient.Exceptions;
using Plugin.Localization;

namespace PackageAssistant.ViewModels.Pages
{
	/// <summary>
	/// Start and End from IStartStop only toggle the Wi-Fi flag, and of the progress-reporting
	/// methods only SendNotification acts; the rest accept and ignore their calls.
	/// </summary>
	public class AndroidDevice : PackageAssistantBaseViewModel,
		IRebootable,
		IDisposable,
		IStartStop,
		IProcessReporter,
		IProgressReporter
	{
		/// <summary>
		/// Marks a detail as not yet read. The start/stop pair and UpdateSupportedStorages compare
		/// against it by value, so a device value that is literally "None" is treated as unknown.
		/// </summary>
		private const string DEFAULT_INFO_FIELD = "None";

		/// <summary>
		/// Canceled and disposed in Dispose; GetCancellationToken hands out its token.
		/// </summary>
		private readonly CancellationTokenSource _cancellationTokenSource;

		/// <summary>
		/// The adb record this device wraps: Serial and State read from it, and ChangeDeviceStateBy
		/// writes its State in place.
		/// </summary>
		public DeviceData DeviceData { get; }

		public event EventHandler StatusWasChanged;
		public event EventHandler<DeviceEventArgs> IWasClicked;
		public event EventHandler<DeviceEventArgs> ExcludeWasClicked;
		/// <summary>
		/// Raised after the installed-package dictionary changes through remote installs, restores,
		/// uninstalls and install runs, so handlers can re-read InstalledPackages.
		/// </summary>
		public event EventHandler InstalledApksWasChanged;

		#region Devices Properties
		/// <summary>
		/// Obtained once for this DeviceData; every install, uninstall, backup and package listing
		/// in this class goes through it.
		/// </summary>
		private readonly IPackageManager _packageManager;
		private readonly IAnalyticsManager _analyticsManager;
		private readonly ISettingManager _settingManager;
		/// <summary>
		/// Starts signaled, so the first StartWorkWithPaHelper passes at once; a second caller
		/// blocks until EndWorkWithPaHelper, and each Set releases one waiter.
		/// </summary>
		private readonly AutoResetEvent _workWithPaHelper;

		/// <summary>
		/// Zero means no port forwarding; any other value makes DeviceIsForwarded true.
		/// </summary>
		public int DeviceForwardedPort { get; set; }

		[JsonIgnore]
		public bool DeviceIsForwarded { get => !DeviceForwardedPort.Equals(0); }

		/// <summary>
		/// Set true only by StopGettingDeviceInformation, once gathering has finished.
		/// </summary>
		public bool DeviceIsReadyForWork
		{
			get => GetValue<bool>();
			private set => SetValue(value);
		}

		/// <summary>
		/// Uses the serial when either part is empty; with both placeholders still in place the
		/// name reads "None None".
		/// </summary>
		[DependsOnProperty(nameof(Manufacture), nameof(Model))]
		public string Name => !string.IsNullOrEmpty(Manufacture) && !string.IsNullOrEmpty(Model) ? $"{Manufacture} {Model}" : Serial;

		[DependsOnProperty(nameof(Name))]
		public string MemoryDescriptionName => $"{Name} - {MemoryDescriptionString}";

		[JsonIgnore]
		public DeviceState State => DeviceData.State;

		[JsonIgnore]
		public string Serial => DeviceData.Serial;

		public string Imei
		{
			get => GetValue<string>();
			set => SetValue(value, nameof(Imei));
		}

		/// <summary>
		/// Blank values fail, then the length must be 14 to 16 characters; the four-character
		/// placeholder "None" therefore reports false.
		/// </summary>
		[JsonIgnore]
		[DependsOnProperty(nameof(Imei))]
		public bool IsImeiExists => !string.IsNullOrWhiteSpace(Imei) && Imei.Length >= 14 && Imei.Length <= 16;

		[JsonIgnore]
		public string Imei2
		{
			get => GetValue<string>();
			set => SetValue(value, nameof(Imei2));
		}

		[JsonIgnore]
		[DependsOnProperty(nameof(Imei2))]
		public bool IsImei2Exists => !string.IsNullOrWhiteSpace(Imei2) && Imei2.Length >= 14 && Imei2.Length <= 16;

		[JsonIgnore]
		public SimCardInfo[] SimCards
		{
			get => GetValue<SimCardInfo[]>(); 
			set => SetValue(value);
		}

		[JsonIgnore]
		public string PhoneNumber1
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		/// <summary>
		/// Requires 11 to 14 characters, so a 10-character number reports false.
		/// </summary>
		[JsonIgnore]
		[DependsOnProperty(nameof(PhoneNumber1))]
		public bool IsPhoneNumber1Exists => !string.IsNullOrWhiteSpace(PhoneNumber1) && PhoneNumber1.Length > 10 && PhoneNumber1.Length < 15;

		[JsonIgnore]
		public string PhoneNumber2
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		[JsonIgnore]
		[DependsOnProperty(nameof(PhoneNumber2))]
		public bool IsPhoneNumber2Exists => !string.IsNullOrWhiteSpace(PhoneNumber2) && PhoneNumber2.Length > 10 && PhoneNumber2.Length < 15;

		/// <summary>
		/// The HashSet drops a duplicate when both numbers are equal and the filter removes null or
		/// empty ones, so two equal numbers give one entry and two nulls give an empty array.
		/// </summary>
		[JsonIgnore]
		[DependsOnProperty(nameof(PhoneNumber1), nameof(PhoneNumber2))]
		public string[] PhoneNumbers => new HashSet<string>() { PhoneNumber1, PhoneNumber2 }.Where(number => !string.IsNullOrEmpty(number)).ToArray();

		public string AndroidVersion
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		public int MaxSdkVersion
		{
			get => GetValue<int>();
			set => SetValue(value);
		}

		/// <summary>
		/// Zero, the value while information is being gathered, shows as empty text.
		/// </summary>
		[DependsOnProperty(nameof(MaxSdkVersion))]
		public string MaxSdkVersionString => !MaxSdkVersion.Equals(0) ? MaxSdkVersion.ToString() : string.Empty;

		public double FreeSpace
		{
			get => GetValue<double>();
			set => SetValue(value);
		}

		public double TotalSpace { get; set; }

		/// <summary>
		/// Treats FreeSpace as bytes: divided by 1024*1024 and truncated, so 1,572,864 bytes shows
		/// as "1 Mb".
		/// </summary>
		[DependsOnProperty(nameof(FreeSpace))]
		public string FreeSpaceString => !FreeSpace.Equals(0) ? $"{Math.Truncate(FreeSpace / (1024 * 1024))} Mb" : string.Empty;

		/// <summary>
		/// 1073741824 is 1024 cubed; with TotalSpace 34,359,738,368 and FreeSpace 5,368,709,120 the
		/// text reads "32Gb (5Gb " plus the localized word for free and ")".
		/// </summary>
		public string MemoryDescriptionString => !FreeSpace.Equals(0) ? $"{Math.Round(TotalSpace / 1073741824, 1)}Gb ({Math.Round(FreeSpace / 1073741824, 1)}Gb {Localization.Free})" : string.Empty;

		public string Manufacture
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		public string Model
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		public string Architecture
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		public string AndroidId
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		public string[] SupportedArchitecture
		{
			get => GetValue<string[]>();
			set => SetValue(value);
		}

		[JsonIgnore]
		[DependsOnProperty(nameof(SupportedArchitecture))]
		public string SupportedArchitectureString
		{
			get => SupportedArchitecture != null ? string.Join(",", SupportedArchitecture) : string.Empty;
		}

		/// <summary>
		/// Device-side paths without change notification; GetStoragePathBy and the backup
		/// generation use them, and the placeholder means the storage was not found.
		/// </summary>
		public string InternalStorage { get; set; }

		public string ExternalStorage { get; set; }

		/// <summary>
		/// Keyed by package name. UpdateInstalledPackagesAsync replaces the whole instance, so read
		/// the property anew rather than keeping an earlier reference.
		/// </summary>
		[JsonIgnore]
		public Dictionary<string, InstalledPackage> InstalledPackagesDictionary { get; private set; }

		/// <summary>
		/// Not marked JsonIgnore, so Newtonsoft serialization of the device includes these package
		/// names.
		/// </summary>
		public string[] INstalledPackages => InstalledPackagesDictionary.Select(pair => pair.Value.PackageName).ToArray();

		/// <summary>
		/// Builds a new list on every read, a snapshot that later dictionary changes do not update.
		/// </summary>
		[JsonIgnore]
		public IReadOnlyCollection<InstalledPackage> InstalledPackages => new List<InstalledPackage>(InstalledPackagesDictionary.Values).AsReadOnly();

		[JsonIgnore]
		public bool QuickInstallSelected { get; set; }

		[JsonIgnore]
		public bool IsChecked
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Filled by UpdateSupportedStorages and queried by SupportsStorage.
		/// </summary>
		[JsonIgnore]
		public ISet<StorageType> SupportedStorages { get; }

		[JsonIgnore]
		public List<LocalizedStorageTransferType> StorageTypesForTransfer { get; set; }

		/// <summary>
		/// Matches the whole Manufacture value against AppConfig.XiaomiManufacturers ignoring case;
		/// when true, installs go through backup restore if UseBackups is on and analytics events
		/// are labelled "Restore Backup".
		/// </summary>
		public bool NeedToRestoreBackup => AppConfig.XiaomiManufacturers.Contains(Manufacture, StringComparer.OrdinalIgnoreCase);

		[JsonIgnore]
		public LocalizedStorageTransferType SelectedStorageTransferType { get; set; }

		public bool ProcessCompleted
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public bool IsWiFiConnection 
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public bool IsWiFiConnectionError
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		public bool WifiConnectiongInProcess
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Before the IMEI is read this key begins with the "None" placeholder, as in "None-"
		/// followed by the serial.
		/// </summary>
		public string UniqueKey => Imei + "-" + Serial;

		/// <summary>
		/// Every state except Offline and Unauthorized counts as accessible.
		/// </summary>
		public bool HaveAccessToDevice => State != DeviceState.Offline && State != DeviceState.Unauthorized;

		/// <summary>
		/// Path depends on the current UI culture name; HandleChangeLocalization re-raises this
		/// property when the language changes.
		/// </summary>
		[JsonIgnore]
		public string AllowUSBDebugingImageSource => AppPaths.GetUsbDebuggingImagePath(CrossLocalization.Current.CurrentCulture.Name);

		public string VerifyAppsOverUSBDisableMessage { get; set; }

		/// <summary>
		/// True unless the message contains "Get settings result: 0", so the constructor's "Not
		/// seted!" reads as an error until a real result is stored; SetSimInfoAsync asks the user
		/// whether to continue when this is true.
		/// </summary>
		public bool ChangeVerifyAppsOverUSBDisableMessageHaveError => !VerifyAppsOverUSBDisableMessage.Contains("Get settings result: 0");

		public bool IsMIUIOptimizationEnabled
		{
			get => GetValue<bool>();
			// Setting true blocks on the warning dialog task before the value is stored; setting
			// false stores silently, which is why the constructor's false assignment shows
			// nothing.
			set
			{
				if (value)
				{
					ErrorDialogBuilder.ShowMiuiOptimizationErrorAsync(Name).Wait();
				}

				SetValue(value);
			}
		}

		/// <summary>
		/// Case-sensitive substring test on Manufacture, unlike the whole-value, case-insensitive
		/// list match in NeedToRestoreBackup; it selects the named preparation-error dialogs.
		/// </summary>
		[DependsOnProperty(nameof(Manufacture))]
		public bool ThisIsXiaomi => Manufacture.Contains("Xiaomi");

		#endregion

		#region Market Apks properties

		/// <summary>
		/// The flag passed to RunCommandAsync by UpdateInstalledPackagesAsync and
		/// UninstallPackagesAsync.
		/// </summary>
		[JsonIgnore]
		public bool InstalledPacakgesInProcess
		{
			get => GetValue<bool>();
			set => SetValue(value);
		}

		/// <summary>
		/// Written by UninstallPackagesAsync as the count handled so far followed by "from" and the
		/// total.
		/// </summary>
		[JsonIgnore]
		public string InstalledPacakgesInProcessMessage
		{
			get => GetValue<string>();
			set => SetValue(value);
		}

		[JsonIgnore]
		public DeviceMarketControlViewModel DeviceMarketControlViewModel { get; }
		#endregion

		#region Device Commands

		[JsonIgnore]
		public ICommand OpenInformationPageCommand { get; set; }
		[JsonIgnore]
		public ICommand OpenTransferProcessPageCommand { get; set; }
		[JsonIgnore]
		public ICommand InstallCommand { get; set; }
		[JsonIgnore]
		public ICommand GenerateMiuiBackup { get; set; }
		[JsonIgnore]
		public ICommand UninstallCommand { get; set; }
		[JsonIgnore]
		public ICommand ClickCommand { get; set; }
		[JsonIgnore]
		public ICommand ExcludeCommand { get; set; }
		[JsonIgnore]
		public ICommand RescanImeiCommand { get; set; }
		[JsonIgnore]
		public ICommand SetPhoneNumbersCommand { get; set; }
		[JsonIgnore]
		public ICommand OpenGoogleRegistrationPageCommand { get; set; }
		[JsonIgnore]
		public ICommand OpenDeviceBackupAndRecoveryPageCommand { get; set; }
		[JsonIgnore]
		public ICommand OpenMarketingOffersPageCommand { get; set; }
		[JsonIgnore]
		public ICommand OpenLoansPageCommand { get; set; }
		#endregion

		#region Device Pages

		/// <summary>
		/// GoToPage keeps this in step with CurrentPageViewModel, except for Loans, which has no
		/// view model here and leaves the previous one shown.
		/// </summary>
		[JsonIgnore]
		public DevicePageType CurrentPage
		{
			get => GetValue<DevicePageType>();
			set => SetValue(value);
		}

		[JsonIgnore]
		public PackageAssistantBaseViewModel CurrentPageViewModel
		{
			get => GetValue<PackageAssistantBaseViewModel>();
			set => SetValue(value);
		}

		[JsonIgnore]
		public TransferProcessViewModel TransferProcessViewModel { get; }

		[JsonIgnore]
		public DeviceGoogleRegistrationViewModel DeviceGoogleRegistrationViewModel { get; }

		[JsonIgnore]
		public DeviceBackupAndRecoveryViewModel DeviceBackupAndRecoveryViewModel { get; }

		[JsonIgnore]
		public DeviceMarketingOffersViewModel DeviceMarketingOffersViewModel { get; }

		[JsonIgnore]
		public PackageAdditionControlViewModel PackageAdditionControlViewModel { get; }

		/// <summary>
		/// True only while neither the market control nor the package-addition control is visible;
		/// HandleChangeVisibleFullWindowControls re-raises it.
		/// </summary>
		[JsonIgnore]
		public bool IsDevicePageVisible { get => !DeviceMarketControlViewModel.ControlVisible && !PackageAdditionControlViewModel.ControlVisible; }

		#endregion

		/// <summary>
		/// Starts signaled. StartGettingDeviceInformation takes it and StopGettingDeviceInformation
		/// releases it, so code that calls WaitOne then Set blocks during gathering and passes
		/// straight through otherwise.
		/// </summary>
		public AutoResetEvent GetDeviceInformationResetEvent { get; }

		#region Constructor && public methods

		/// <summary>
		/// Construction without a DeviceData is refused with ArgumentNullException naming
		/// DeviceData.
		/// </summary>
		public AndroidDevice() => throw new ArgumentNullException(nameof(DeviceData));	
		public AndroidDevice(DeviceData data)
		{
			_cancellationTokenSource = new CancellationTokenSource();
			DeviceData = data;

			// The device view model itself serves as the Information page.
			CurrentPageViewModel = this;
			CurrentPage = DevicePageType.Information;

			OpenInformationPageCommand = new MvvmCommand(OpenInformationPage);
			OpenTransferProcessPageCommand = new MvvmCommand(OpenTransferPage);
			OpenDeviceBackupAndRecoveryPageCommand = new MvvmCommand(OpenDeviceBackupAndRecoveryPage);
			OpenGoogleRegistrationPageCommand = new MvvmCommand(OpenGoogleRegistrationPage);
			OpenMarketingOffersPageCommand = new MvvmCommand(OpenMarketingOffersPage);
			OpenLoansPageCommand = new MvvmCommand(OpenLoansPage);

			InstallCommand = new MvvmCommand(async (object executeParam) => await InstallPackagesAsync(executeParam));
			// Passes a fixed non-null parameter, which makes InstallPackagesAsync generate a
			// backup instead of installing; InstallCommand forwards whatever parameter the binding
			// gives.
			GenerateMiuiBackup = new MvvmCommand(async (object executeParam) => await InstallPackagesAsync("GenerateMiuiBackup"));
			UninstallCommand = new MvvmCommand(UninstallPackagesAsync);
			ClickCommand = new MvvmCommand(Click);
			ExcludeCommand = new MvvmCommand(Exclude);
			RescanImeiCommand = new MvvmCommand(RescanImei);
			SetPhoneNumbersCommand = new MvvmCommand(SetPhoneNumbers);

			#region Set Default Values

			// Placeholders mark every detail as unknown; StartGettingDeviceInformation recognises
			// exactly these values, including int.MaxValue and double.MaxValue for the numeric
			// fields.
			Imei = DEFAULT_INFO_FIELD;
			Imei2 = DEFAULT_INFO_FIELD;
			AndroidVersion = DEFAULT_INFO_FIELD;
			MaxSdkVersion = int.MaxValue;
			// With double.MaxValue as free space, the install space check passes while the real
			// size is unknown.
			FreeSpace = double.MaxValue;
			Manufacture = DEFAULT_INFO_FIELD;
			Model = DEFAULT_INFO_FIELD;
			AndroidId = DEFAULT_INFO_FIELD;
			Architecture = DEFAULT_INFO_FIELD;
			SupportedArchitecture = new[] { DEFAULT_INFO_FIELD };
			InternalStorage = DEFAULT_INFO_FIELD;
			ExternalStorage = DEFAULT_INFO_FIELD;
			StorageTypesForTransfer = new List<LocalizedStorageTransferType>();
			IsWiFiConnection = false;
			IsWiFiConnectionError = false;
			DeviceIsReadyForWork = false;
			VerifyAppsOverUSBDisableMessage = "Not seted!";
			IsMIUIOptimizationEnabled = false;
			SimCards = Array.Empty<SimCardInfo>();

			#endregion

			DeviceMarketControlViewModel = new DeviceMarketControlViewModel(this);
			// Both full-window controls refresh IsDevicePageVisible, the addition control also
			// toggles the market filter handlers, and the result view and transfer process drive
			// ProcessCompleted; Dispose removes these handlers.
			DeviceMarketControlViewModel.ChangeControlVisible += HandleChangeVisibleFullWindowControls;

			PackageAdditionControlViewModel = new PackageAdditionControlViewModel();
			PackageAdditionControlViewModel.ChangeControlVisible += HandleChangeVisibleFullWindowControls;
			PackageAdditionControlViewModel.ChangeControlVisible += HandleChangeVisibleAdditPackageControl;
			DeviceMarketControlViewModel.InstallationPakagesResultViewModel.ChangeControlVisible += HandleProcessCompletedEvent;

			TransferProcessViewModel = new TransferProcessViewModel(this);
			TransferProcessViewModel.StartTransferEvent += StartTransferProcess;
			TransferProcessViewModel.ProcessChangedEvent += HandleProcessCompletedEvent;
			DeviceGoogleRegistrationViewModel = new DeviceGoogleRegistrationViewModel(this);
			DeviceBackupAndRecoveryViewModel = new DeviceBackupAndRecoveryViewModel(this);
			DeviceMarketingOffersViewModel = new DeviceMarketingOffersViewModel();
			_packageManager = PackageManagerGetter.Get(DeviceData, true);
			InstalledPackagesDictionary = new Dictionary<string, InstalledPackage>();

			DeviceForwardedPort = 0;
			SupportedStorages = new HashSet<StorageType>();
			// Created signaled so an install started before any information gathering does not
			// block.
			GetDeviceInformationResetEvent = new AutoResetEvent(true);
			_analyticsManager = PackageAssistant.DI.ServiceLocator.AnalyticsManager;
			_settingManager = PackageAssistant.DI.ServiceLocator.SettingManager;
			_workWithPaHelper = new AutoResetEvent(true);

			// A static app-wide event; Dispose unsubscribes so the event does not keep this
			// instance reachable.
			PackageAssistantApp.ChangeLocalization += HandleChangeLocalization;
		}

		private void HandleChangeLocalization(object obj, System.EventArgs args)
		{
			OnPropertyChanged(nameof(AllowUSBDebugingImageSource));
		}

		public string GetInfoForErrors()
		{
			var dictionary = new Dictionary<string, object>
			{
				{ nameof(Name), Name },
				{ nameof(Model), Model },
				{ nameof(IsWiFiConnection), IsWiFiConnection },
				{ nameof(HaveAccessToDevice), HaveAccessToDevice },
				{ nameof(FreeSpace), FreeSpace },
				{ nameof(MaxSdkVersion), MaxSdkVersion },
				{ nameof(NeedToRestoreBackup), NeedToRestoreBackup },
				{ nameof(ChangeVerifyAppsOverUSBDisableMessageHaveError), ChangeVerifyAppsOverUSBDisableMessageHaveError },
				{ nameof(IsMIUIOptimizationEnabled), IsMIUIOptimizationEnabled }
			};

			// Each dictionary entry formats as "[Key, Value]", so the text reads like "[Name, Acme
			// X1]; [Model, X1]; ..." for error logs.
			return string.Join("; ", dictionary);
		}

		#region Abstract methods	

		/// <summary>
		/// Copies a device file into the shared root temp folder under its own file name, replacing
		/// any local file of that name; on any failure it logs and returns null, otherwise the
		/// local path.
		/// </summary>
		public string PullFileToTempFolder(string remotePath)
		{
			var tempFolderPath = PackageAssistant.DI.ServiceLocator.LocalDriveManager.GetWorkTempFolder(TempFolderType.RootTemp);
			var localFilePath = Path.Combine(tempFolderPath, Path.GetFileName(remotePath));

			try
			{
				using (var fileStream = File.Open(localFilePath, FileMode.Create))
				using (var syncService = SyncGetter.GetSyncService(DeviceData))
				{
					// No progress receiver and no cancellation, so the call blocks until the pull
					// ends.
					syncService.Pull(remotePath, fileStream, null, CancellationToken.None);
				}
			}
			catch (Exception ex)
			{
				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, new ExceptionDetails(ex, null, nameof(PullFileToTempFolder)), Name, inTask: true, maxSecondsWork: 15);
				return null;
			}

			return localFilePath;
		}

		public async Task<InstallationOutcome> InstallApkAsync(Apk apk, CancellationToken cancellationToken, bool reinstall = false)
		{
			// Runs on the thread pool. The status ends as Successful, OperationCanceled,
			// SocketError or UnknownError, and the finally block sends analytics for each of these
			// outcomes.
			return await Task.Run(() =>
			{
				_analyticsManager.SetRequested(DeviceMarketControlViewModel.InstallApksViewModel, apk);

				var progressResult = InstallationStatusResult.Successful;
				try
				{
					// ApkManager picks the APK file variant that suits this device; the reinstall
					// flag comes from the caller.
					_packageManager.InstallPackage(ServiceLocator.ApkManager.GetSupportedApkFile(this, apk)?.FullFilePath, reinstall);
				}
				catch (OperationCanceledException)
				{
					progressResult = InstallationStatusResult.OperationCanceled;
				}
				catch (Exception ex)
				{
					// Socket, unresponsive-shell and no-data failures are handled alike: a
					// blocking dialog naming the device, then SocketError.
					if (ex is SocketException)
					{
						DialogPresenter.ShowInterferingProgram(Name).Wait();
						progressResult = InstallationStatusResult.SocketError;
					}
					else if (ex is ShellCommandUnresponsiveException || ex is NoDataException)
					{
						DialogPresenter.ShowInterferingProgram(Name).Wait();
						progressResult = InstallationStatusResult.SocketError;
					}
					else
					{
						var errorInformation = new Dictionary<string, object>
						{
							{ GetType().Name, GetInfoForErrors() },
							{ "FilePath", ServiceLocator.ApkManager.GetSupportedApkFile(this, apk)?.FullFilePath }
						};
						var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(InstallApkAsync));
						PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);
						progressResult = InstallationStatusResult.UnknownError;
					}
				}
				finally
				{
					// Duration is the install timer's current value in the constant "c" format,
					// for example "00:01:05".
					_analyticsManager.SendAnalyticsItem(
						device: this,
						apk: apk,
						apkFile: ServiceLocator.ApkManager.GetSupportedApkFile(this, apk),
						duration: DeviceMarketControlViewModel.InstallApksViewModel.InstallationTimeCounterViewModel.TimerTime.ToString("c"),
						installStatus: progressResult.ToString(),
						mEvent: NeedToRestoreBackup ? "Restore Backup" : "Install");
				}

				return new InstallationOutcome(progressResult);
			});
		}

		/// <summary>
		/// Reports success without touching the device when packageName is already recorded and no
		/// reinstall is asked. After a successful install the name is recorded directly; without a
		/// name the whole package list is re-read, blocking on Wait.
		/// </summary>
		public InstallationOutcome InstallPackage(string packageFilePath, string packageName = null, bool reinstall = false)
		{
			if (!string.IsNullOrEmpty(packageName) && InstalledPackagesDictionary.ContainsKey(packageName) && !reinstall)
			{
				return new InstallationOutcome(true);
			}

			try
			{
				_packageManager.InstallPackage(packageFilePath, reinstall);

				if (!string.IsNullOrEmpty(packageName))
				{
					InstalledPackagesDictionary[packageName] = new InstalledPackage(packageName);
				}
				else
				{
					UpdateInstalledPackagesAsync().Wait();
				}
				return new InstallationOutcome(true);
			}
			catch(OperationCanceledException)
			{
				return new InstallationOutcome(InstallationStatusResult.OperationCanceled);
			}
			catch (Exception ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ GetType().Name, GetInfoForErrors() },
					{ nameof(packageFilePath), packageFilePath }
				};
				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(InstallPackage));
				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				// Cancellation returns before this logging; connection-type failures show the
				// interfering-program dialog and return SocketError, and other exceptions are
				// wrapped into the outcome.
				if (ex is SocketException || ex is ShellCommandUnresponsiveException || ex is NoDataException)
				{
					DialogPresenter.ShowInterferingProgram(Name).Wait();
					return new InstallationOutcome(InstallationStatusResult.SocketError);
				}

				return new InstallationOutcome(ex);
			}
		}

		/// <summary>
		/// Installs from a path already on the device with the same skip and bookkeeping as
		/// InstallPackage, but raises InstalledApksWasChanged when a name is given. With
		/// throwException it rethrows after logging, and "throw;" keeps the original stack trace.
		/// </summary>
		public InstallationOutcome InstallRemotePackage(
			string packageFilePath,
			string packageName,
			bool reinstall = false,
			bool throwException = false)
		{
			if (!string.IsNullOrEmpty(packageName) && InstalledPackagesDictionary.ContainsKey(packageName) && !reinstall)
			{
				return new InstallationOutcome(true);
			}

			try
			{
				_packageManager.InstallRemotePackage(packageFilePath, reinstall);

				if (!string.IsNullOrEmpty(packageName))
				{
					InstalledPackagesDictionary[packageName] = new InstalledPackage(packageName);
					InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					UpdateInstalledPackagesAsync().Wait();
				}
				return new InstallationOutcome(true);
			}
			catch (Exception ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ GetType().Name, GetInfoForErrors() },
					{ nameof(packageFilePath), packageFilePath }
				};
				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(InstallRemotePackage));
				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				if (throwException)
				{
					throw;
				}

				return new InstallationOutcome(ex);
			}
		}

		/// <summary>
		/// Same contract as InstallRemotePackage for a package whose parts are several device-side
		/// files, all passed in a single call.
		/// </summary>
		public InstallationOutcome InstallRemoteSplitPackage(
			List<RemotePackageInfo> remotePackages,
			string packageName,
			bool reinstall = false,
			bool throwException = false)
		{
			if (!string.IsNullOrEmpty(packageName) && InstalledPackagesDictionary.ContainsKey(packageName) && !reinstall)
			{
				return new InstallationOutcome(true);
			}

			try
			{
				_packageManager.InstallRemoteSplitPackage(remotePackages, reinstall);

				if (!string.IsNullOrEmpty(packageName))
				{
					InstalledPackagesDictionary[packageName] = new InstalledPackage(packageName);
					InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
				}
				else
				{
					UpdateInstalledPackagesAsync().Wait();
				}
				return new InstallationOutcome(true);
			}
			catch (Exception ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ GetType().Name, GetInfoForErrors() },
					{ nameof(remotePackages), remotePackages }
				};
				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(InstallRemoteSplitPackage));
				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				if (throwException)
				{
					throw;
				}

				return new InstallationOutcome(ex);
			}
		}

		/// <summary>
		/// Only packages missing from the dictionary go to BackupAsyncFor, but each input file
		/// still gets one result: already-present ones report Successful, the rest carry the backup
		/// info for their name, and only error-free entries are recorded as installed.
		/// </summary>
		public async Task<List<InstalledPackageResult>> RestoreBackupAsyncFor(
			LocalApkFileInfo[] apkFiles,
			IBackupProgressReceiver receiver,
			CancellationToken cancellationToken)
		{
			var installedResultsList = new List<InstalledPackageResult>();

			var tempFolderPath = PackageAssistant.DI.ServiceLocator.LocalDriveManager.GetWorkTempFolder(TempFolderType.RootTemp);
			var apks = apkFiles.Where(apk => !InstalledPackagesDictionary.ContainsKey(apk.PackageName)).ToArray();

			try
			{
				var backupableApksInfo = await _packageManager.BackupAsyncFor(apks, AppPaths.AdbPath, tempFolderPath, receiver, cancellationToken);

				// Example: for files a, b and c with a already installed, b returned without error
				// and c absent from the result, a reports Successful, b its info, c null info, and
				// only b joins the dictionary.
				foreach (var apk in apkFiles)
				{
					if (InstalledPackagesDictionary.ContainsKey(apk.PackageName))
					{
						installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.Successful));
						continue;
					}

					var apkInfo = DictionaryLookupExtensions.GetValueOrDefault(backupableApksInfo, apk.PackageName);

					if (apkInfo != null && !apkInfo.HaveAnError)
					{
						InstalledPackagesDictionary[apk.PackageName] = new InstalledPackage(apk.PackageName);
					}

					installedResultsList.Add(new InstalledPackageResult(apk, apkInfo));
				}

				InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (BackupException ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ nameof(ex.BackupableApksInfo), ex.BackupableApksInfo },
					{ nameof(ex.BackupExceptionType), ex.BackupExceptionType }
				};

				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(RestoreBackupAsyncFor));

				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				foreach (var apk in apkFiles)
				{
					installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.UnknownError));
				}

				await PackageAssistant.DI.ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
				{
					Title = Localization.Error,
					Message = Localization.CantCreateAdbSocket
				});
			}

			// Reached after success and after BackupException, so the temp folder is cleared in
			// both cases.
			PackageAssistant.DI.ServiceLocator.LocalDriveManager.ClearFolder(tempFolderPath, true);

			return installedResultsList;
		}

		/// <summary>
		/// Apk overload: APKs without a supported file for this device are left out of the backup
		/// and reported NotSupportedError. Progress and cancellation come from
		/// InstallApksViewModel, and a BackupException here shows no box.
		/// </summary>
		public async Task<List<InstalledPackageResult>> RestoreBackupAsyncFor(IReadOnlyCollection<Apk> apksForBackup)
		{
			var installedResultsList = new List<InstalledPackageResult>();

			var apkManager = ServiceLocator.ApkManager;
			var apks = apksForBackup
				.Where(apk => !InstalledPackagesDictionary.ContainsKey(apk.PackageName))
				.Select(apk => apkManager.GetSupportedApkFile(this, apk))
				.Where(apk => apk != null).ToArray();

			var tempFolderPath = PackageAssistant.DI.ServiceLocator.LocalDriveManager.GetWorkTempFolder(TempFolderType.RootTemp);

			try
			{
				var backupableApksInfo = await _packageManager.BackupAsyncFor(
					apks,
					AppPaths.AdbPath,
					tempFolderPath,
					DeviceMarketControlViewModel.InstallApksViewModel,
					DeviceMarketControlViewModel.InstallApksViewModel.GetCancellationToken());

				// If the same package appears twice and the first entry's backup succeeded, the
				// second finds it in the dictionary and reports Successful.
				foreach (var apk in apksForBackup)
				{
					if (InstalledPackagesDictionary.ContainsKey(apk.PackageName))
					{
						installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.Successful));
						continue;
					}

					var apkInfo = DictionaryLookupExtensions.GetValueOrDefault(backupableApksInfo, apk.PackageName);

					if (apkInfo != null && !apkInfo.HaveAnError)
					{
						InstalledPackagesDictionary[apk.PackageName] = new InstalledPackage(apk);
					}

					if (apkManager.GetSupportedApkFile(this, apk) != null)
					{
						installedResultsList.Add(new InstalledPackageResult(apk, apkInfo));
					}
					else
					{
						installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.NotSupportedError));
					}
				}

				InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (BackupException ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ nameof(ex.BackupableApksInfo), ex.BackupableApksInfo },
					{ nameof(ex.BackupExceptionType), ex.BackupExceptionType }
				};

				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(RestoreBackupAsyncFor));

				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				foreach (var apk in apksForBackup)
				{
					installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.UnknownError));
				}
			}

			PackageAssistant.DI.ServiceLocator.LocalDriveManager.ClearFolder(tempFolderPath, true);

			return installedResultsList;
		}

		/// <summary>
		/// Same flow as the Apk restore overload, but calls MIUIBackupAsyncFor and hands it
		/// InternalStorage as the device storage path.
		/// </summary>
		public async Task<List<InstalledPackageResult>> GenerateMIUIBackupAsyncFor(IReadOnlyCollection<Apk> apksForBackup)
		{
			var installedResultsList = new List<InstalledPackageResult>();

			var apkManager = ServiceLocator.ApkManager;
			var apks = apksForBackup
				.Where(apk => !InstalledPackagesDictionary.ContainsKey(apk.PackageName))
				.Select(apk => apkManager.GetSupportedApkFile(this, apk))
				.Where(apk => apk != null).ToArray();

			var tempFolderPath = PackageAssistant.DI.ServiceLocator.LocalDriveManager.GetWorkTempFolder(TempFolderType.RootTemp);

			try
			{
				var backupableApksInfo = await _packageManager.MIUIBackupAsyncFor(
					apkFiles: apks,
					internalStorage: InternalStorage,
					folderPath: tempFolderPath,
					receiver: DeviceMarketControlViewModel.InstallApksViewModel,
					cancellationToken: DeviceMarketControlViewModel.InstallApksViewModel.GetCancellationToken());

				foreach (var apk in apksForBackup)
				{
					if (InstalledPackagesDictionary.ContainsKey(apk.PackageName))
					{
						installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.Successful));
						continue;
					}

					var apkInfo = DictionaryLookupExtensions.GetValueOrDefault(backupableApksInfo, apk.PackageName);

					if (apkInfo != null && !apkInfo.HaveAnError)
					{
						InstalledPackagesDictionary[apk.PackageName] = new InstalledPackage(apk);
					}

					if (apkManager.GetSupportedApkFile(this, apk) != null)
					{
						installedResultsList.Add(new InstalledPackageResult(apk, apkInfo));
					}
					else
					{
						installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.NotSupportedError));
					}
				}

				InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
			}
			catch (BackupException ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ nameof(ex.BackupableApksInfo), ex.BackupableApksInfo },
					{ nameof(ex.BackupExceptionType), ex.BackupExceptionType }
				};

				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(GenerateMIUIBackupAsyncFor));

				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				foreach (var apk in apksForBackup)
				{
					installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.UnknownError));
				}
			}

			PackageAssistant.DI.ServiceLocator.LocalDriveManager.ClearFolder(tempFolderPath, true);

			return installedResultsList;
		}

		/// <summary>
		/// Installs one APK at a time in list order, reinstalling only when the global ReplaceAPK
		/// setting is Replase. Once the token is canceled, the remaining APKs report
		/// OperationCanceled without a device call and the installed count stops advancing.
		/// </summary>
		public async Task<List<InstalledPackageResult>> InstallPackagesAsync(IReadOnlyCollection<Apk> apksForInstall)
		{
			var installApksViewModel = DeviceMarketControlViewModel.InstallApksViewModel;
			var installedResultsList = new List<InstalledPackageResult>();
			var IsNeedToReinstall = _settingManager.GlobalSettings.ReplaceAPK == ReplaceApk.Replase;
			var cancellationToken = installApksViewModel.GetCancellationToken();

			foreach (var apk in apksForInstall)
			{
				if (cancellationToken.IsCancellationRequested)
				{
					installedResultsList.Add(new InstalledPackageResult(apk, InstallationStatusResult.OperationCanceled));
					continue;
				}

				installApksViewModel.StartInstall(apk);
				var result = await InstallApkAsync(apk, cancellationToken, IsNeedToReinstall);
				installedResultsList.Add(new InstalledPackageResult(apk, result.InstallationResult));
				installApksViewModel.AddOneForAlreadyInstalledByCount();
			}

			return installedResultsList;
		}

		/// <summary>
		/// Names not in the dictionary count as already removed and return true without contacting
		/// the device; on failure the dictionary is left as it was and false is returned, with a
		/// dialog only for SocketException.
		/// </summary>
		public bool UninstallPackage(string packageName)
		{
			if (!InstalledPackagesDictionary.ContainsKey(packageName))
			{
				return true;
			}

			try
			{
				_packageManager.UninstallPackage(packageName);
				InstalledPackagesDictionary.Remove(packageName);
				InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
				return true;
			}
			catch (Exception ex)
			{
				var errorInformation = new Dictionary<string, object>
				{
					{ Name, GetInfoForErrors() },
					{ nameof(packageName), packageName }
				};
				var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(UninstallPackage));
				PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

				if (ex is SocketException)
				{
					DialogPresenter.ShowInterferingProgram(Name).Wait();
				}
				return false;
			}
		}

		/// <summary>
		/// Rebuilds both collections from the storage paths, and the selection ends on the last
		/// entry added: internal only gives Internal, external only gives External, and both append
		/// and select Bouth. An empty path is not the placeholder, so between start and stop of
		/// gathering it counts as supported.
		/// </summary>
		public void UpdateSupportedStorages()
		{
			SupportedStorages.Clear();
			StorageTypesForTransfer.Clear();

			if (!InternalStorage.Equals(DEFAULT_INFO_FIELD))
			{
				SupportedStorages.Add(StorageType.Internal);

				var localizedType = new LocalizedStorageTransferType(StorageTransferType.Internal);
				StorageTypesForTransfer.Add(localizedType);
				SelectedStorageTransferType = localizedType;
			}

			if (!ExternalStorage.Equals(DEFAULT_INFO_FIELD))
			{
				SupportedStorages.Add(StorageType.External);

				var localizedType = new LocalizedStorageTransferType(StorageTransferType.External);
				StorageTypesForTransfer.Add(localizedType);
				SelectedStorageTransferType = localizedType;
			}

			if (StorageTypesForTransfer.Count.Equals(2))
			{
				var localizedType = new LocalizedStorageTransferType(StorageTransferType.Bouth);

				StorageTypesForTransfer.Add(localizedType);
				SelectedStorageTransferType = localizedType;
			}
		}

		/// <summary>
		/// Any storage type other than Internal or External yields an empty string.
		/// </summary>
		public string GetStoragePathBy(StorageType storageType)
		{
			switch (storageType)
			{
				case StorageType.Internal:
					return InternalStorage;
				case StorageType.External:
					return ExternalStorage;
			}

			return string.Empty;
		}

		public bool SupportsStorage(StorageType storageType) => SupportedStorages.Contains(storageType);

		/// <summary>
		/// Pair every call with EndWorkWithPaHelper; a second call blocks until End is called.
		/// </summary>
		public void StartWorkWithPaHelper() => _workWithPaHelper.WaitOne();

		public void EndWorkWithPaHelper() => _workWithPaHelper.Set();

		/// <summary>
		/// Keeps every dictionary entry and only resets icons to the default, skipping those that
		/// already have it.
		/// </summary>
		public void ClearAllInstalledPackages()
		{
			foreach (var installedPackage in InstalledPackagesDictionary.Values)
			{
				if (!installedPackage.IsDefaultIcon)
				{
					installedPackage.SetDefaultIcon();
				}
			}
		}

		/// <summary>
		/// Returns null when the name is not recorded.
		/// </summary>
		public InstalledPackage GetInstalledPackageBy(string packageName) => DictionaryLookupExtensions.GetValueOrDefault(InstalledPackagesDictionary, packageName);

		public bool ContainsPackage(string packageName) => InstalledPackagesDictionary.ContainsKey(packageName);

		public void InvokeStatusChangedEvent() => StatusWasChanged?.Invoke(this, new EventArgs());

		/// <summary>
		/// Attaches the filter handlers of both market controls; ClearMarketHendlers detaches the
		/// same pair.
		/// </summary>
		public void SetMarketHendlers()
		{
			DeviceMarketControlViewModel.SetFilterHendlers();
			PackageAdditionControlViewModel.SetFilterHendlers();
		}

		public void ClearMarketHendlers()
		{
			DeviceMarketControlViewModel.ClearFilterHendlers();
			PackageAdditionControlViewModel.ClearFilterHendlers();
		}

		#endregion

		#endregion

		#region Private methods

		/// <summary>
		/// Replaces the dictionary with the device's current package list, keeping entries whose
		/// AllInfoParsed is false, then lets ApkManager fill each one. Two entries with the same
		/// package name would make ToDictionary throw.
		/// </summary>
		public async Task UpdateInstalledPackagesAsync()
		{
			await RunCommandAsync(() => InstalledPacakgesInProcess, async () =>
			{
				var apkManager = ServiceLocator.ApkManager;

				InstalledPackagesDictionary = _packageManager.GetPackageNames()
					.Select(pair => new InstalledPackage(pair))
					.Where(installedPackage => !installedPackage.AllInfoParsed)
					.ToDictionary(installedPackage => installedPackage.PackageName, installedPackage => installedPackage);

				foreach (var installedPackage in InstalledPackages)
				{
					apkManager.TryToFill(installedPackage);
				}
			});
		}

		#region Devices Commands

		/// <summary>
		/// Raises IWasClicked with this device; listeners decide what a click means.
		/// </summary>
		public void Click(object executeParam)
		{
			IWasClicked?.Invoke(this, new DeviceEventArgs(this));
		}

		public void Exclude(object executeParam)
		{
			ExcludeWasClicked?.Invoke(this, new DeviceEventArgs(this));
		}

		/// <summary>
		/// Opens the IMEI entry window bound to this device.
		/// </summary>
		public async Task RescanImei(object executeParam)
		{
			await ServiceLocator.UIManager.ShowImeiIsRequiredWindow(new ImeiIsRequiredViewModel(this));
		}

		public async Task SetPhoneNumbers(object executeParam)
		{
			await ServiceLocator.UIManager.ShowPhoneNumbersWindow(new PhoneNumbersViewModel(this));
		}

		public async Task InstallPackagesAsync(object executeParam, List<Apk> packages = null)
		{
			// Offline or unauthorized devices get an info box with the serial, and the method
			// returns without raising any event.
			if (!HaveAccessToDevice)
			{
				await DialogPresenter.ShowTitledInfoBox(Serial);

				return;
			}

			var installApksViewModel = DeviceMarketControlViewModel.InstallApksViewModel;
			var apkManager = ServiceLocator.ApkManager;
			// An explicit list wins over the APKs selected in ApkManager; the list then passes
			// through SetRequiredIn and, per settings, the SIM-operator and operator-company
			// additions.
			IReadOnlyCollection<Apk> apksForInstall = packages ?? apkManager.GetAllSelectedApks();

			apksForInstall = apkManager.SetRequiredIn(apksForInstall);

			if (_settingManager.GlobalSettings.InstallAppsForOperators)
			{
				// Operator names come from SimCards, which stays empty until SetSimInfoAsync fills
				// it.
				apksForInstall = apkManager.AddApksBySimOperatorTo(apksForInstall, SimCards.Select(sim => sim.OperatorName).ToArray());
			}

			if (_settingManager.LocalSettings.CurrentUser.OperatorIds.Any())
			{
				apksForInstall = apkManager.AddApksByOperatorCompanyIdTo(apksForInstall);
			}

			// Only clears the local variable; the service instance itself is unaffected.
			apkManager = null;

			// When nothing is left to install, the application-selection dialog is shown and
			// nothing else runs.
			if (!apksForInstall.Any())
			{
				await DialogPresenter.ShowApplicationSelection();

				return;
			}

			await RunCommandAsync(() => installApksViewModel.InstallIsRunning, async () =>
			{
				// The continuation after this short delay runs on the thread pool because of
				// ConfigureAwait(false), so the blocking waits below do not run on the caller's
				// context.
				await Task.Delay(1).ConfigureAwait(false);

				if (QuickInstallSelected)
				{
					new Task(() => _analyticsManager.SendEventItem(AnalyticsEventTypeApiModel.QUICKINSTALL)).Start();
				}

				// Requires 2.5 times the summed MaxFileSize: APKs totalling 200 MB need 500 MB, so
				// with 400 MB free the error box appears and nothing is installed.
				if (apksForInstall.Sum(apk => apk.MaxFileSize) * 2.5 > FreeSpace)
				{
					await PackageAssistant.DI.ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
					{
						Title = Localization.Error,
						Message = $"{Localization.NotEnoughMemoryOnTheDevice}. {Localization.Free} {FreeSpaceString} {Localization.From} {ByteSizeFormatter.FormatMegabytes(apksForInstall.Sum(apk => apk.MaxFileSize) * 2.5)}."
					});
				}
				else
				{
					installApksViewModel.AllForInstallCount = apksForInstall.Count;
					installApksViewModel.SetAlreadyInstalledByCount(0);
					// Waits for any running information gathering to finish, then re-signals at
					// once so the event stays free for others.
					GetDeviceInformationResetEvent.WaitOne();
					GetDeviceInformationResetEvent.Set();
					ServiceLocator.LoggingManager.WriteLogLocalForDevice(Serial, "Start install apps", Name);

					if (ServiceLocator.SettingManager.GlobalSettings.AllowMarketingOffers
						&& ServiceLocator.MarketingManager.GetMarketingOffers().Count() > 0)
					{
						// Not awaited, so installation goes on while the prompt is shown.
						DialogPresenter.ShowEarnMoneyPrompt(this, 2000);
					}

					List<InstalledPackageResult> installedResultsList = new List<InstalledPackageResult>();

					// A null parameter restores or installs and may launch apps afterwards; any
					// other value only generates a backup.
					if (executeParam == null)
					{
						if (NeedToRestoreBackup && _settingManager.GlobalSettings.UseBackups)
						{
							installedResultsList = await RestoreBackupAsyncFor(apksForInstall);
						}
						else
						{
							installedResultsList = await InstallPackagesAsync(apksForInstall);
						}

						// Only APKs that installed successfully and have NeedToRun set are
						// launched afterwards.
						var apksForRun = installedResultsList
							.Where(installedApk => installedApk.InstallationResult == InstallationStatusResult.Successful && installedApk.Apk.NeedToRun)
							.Select(installedApk => installedApk.Apk)
							.ToList();

						if (apksForRun.Count > 0)
						{
							await ServiceLocator.DeviceManager.RunInstalledApksAsync(this, apksForRun);
						}
					}
					else
					{
						installedResultsList = await GenerateMIUIBackupAsyncFor(apksForInstall);
					}

					// Runs on its own task because SendAllInstallAnalytics blocks on the
					// information event.
					new Task(() => SendAllInstallAnalytics(installedResultsList)).Start();
					DeviceMarketControlViewModel.InstallationPakagesResultViewModel.InstalledPackageResults = installedResultsList;
					DeviceMarketControlViewModel.InstallationPakagesResultViewModel.ControlVisible = true;
				}
			});

			// Raised after the command finishes, also when the space check stopped the install.
			InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
			ServiceLocator.LoggingManager.WriteLogLocalForDevice(Serial, "Finish Install Apps", Name);
		}

		public async Task UninstallPackagesAsync(object executeParam)
		{
			await RunCommandAsync(() => InstalledPacakgesInProcess, async () =>
			{
				// Handles the checked packages one by one; a failure is logged and skipped,
				// leaving that package in the dictionary, and the loop goes on.
				var packagesForUninstall = InstalledPackages.Where(package => package.IsChecked).ToList();

				for (var i = 0; i < packagesForUninstall.Count; i++)
				{
					InstalledPacakgesInProcessMessage = $"{i} from {packagesForUninstall.Count}";

					try
					{
						await _packageManager.UninstallPackageAsync(packagesForUninstall[i].PackageName);
					}
					catch (Exception ex)
					{
						var errorInformation = new Dictionary<string, object>
						{
							{ GetType().Name, GetInfoForErrors() },
							{ packagesForUninstall[i].GetType().Name, packagesForUninstall[i] }
						};
						var crashCatch = new ExceptionDetails(ex, errorInformation, nameof(UninstallPackagesAsync));
						PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLocalForDevice(Serial, crashCatch, Name, inTask: true, maxSecondsWork: 15);

						if (ex is SocketException)
						{
							DialogPresenter.ShowInterferingProgram(Name).Wait();
						}
						continue;
					}

					InstalledPackagesDictionary.Remove(packagesForUninstall[i].PackageName);
				}

				InstalledApksWasChanged?.Invoke(this, EventArgs.Empty);
			});
		}
		#endregion

		#region Pages methods

		/// <summary>
		/// Loans and any other unlisted value change CurrentPage only. Showing Transfer subscribes
		/// its view model to device events, and any other page unsubscribes it.
		/// </summary>
		private void GoToPage(DevicePageType page)
		{
			switch (page)
			{
				case DevicePageType.Information:
					CurrentPageViewModel = this;
					break;
				case DevicePageType.Transfer:
					CurrentPageViewModel = TransferProcessViewModel;
					break;
				case DevicePageType.GoogleRegistration:
					CurrentPageViewModel = DeviceGoogleRegistrationViewModel;
					break;
				case DevicePageType.BackupAndRecovery:
					CurrentPageViewModel = DeviceBackupAndRecoveryViewModel;
					break;
				case DevicePageType.MarketingOffers:
					CurrentPageViewModel = DeviceMarketingOffersViewModel;
					break;
			}

			if (CurrentPage != page)
			{
				CurrentPage = page;
			}

			if (CurrentPage == DevicePageType.Transfer)
			{
				TransferProcessViewModel.SubscribeForDevicesChangedEvent();
				TransferProcessViewModel.SubscribeForDeviceChangeStatusEvent();
			}
			else
			{
				TransferProcessViewModel.UnsubscribeForDevicesChangedEvent();
				TransferProcessViewModel.UnsubscribeForDeviceChangeStatusEvent();
			}
		}

		public void OpenInformationPage(object executeParam)
		{
			GoToPage(DevicePageType.Information);
		}

		/// <summary>
		/// Navigates first and checks permission afterwards: with AllowDataTransfer off a blocking
		/// admin-access dialog appears and the previous page returns. An AndroidDevice parameter
		/// preselects that device by its AndroidId.
		/// </summary>
		public void OpenTransferPage(object executeParam)
		{
			var thisPage = CurrentPage;
			GoToPage(DevicePageType.Transfer);
			if (executeParam is AndroidDevice otherDevice)
				TransferProcessViewModel.SelectDeviceByAndroidId(otherDevice.AndroidId);

			if (!_settingManager.GlobalSettings.AllowDataTransfer)
			{
				DialogPresenter.ShowAdminAccess().Wait();
				GoToPage(thisPage);
			}
		}

		public void OpenDeviceBackupAndRecoveryPage(object executeParam)
		{
			var thisPage = CurrentPage;
			GoToPage(DevicePageType.BackupAndRecovery);

			if (!_settingManager.GlobalSettings.AllowBackupAndRecovery)
			{
				DialogPresenter.ShowAdminAccess().Wait();
				GoToPage(thisPage);
			}
		}

		public void OpenGoogleRegistrationPage(object executeParam)
		{
			var thisPage = CurrentPage;
			GoToPage(DevicePageType.GoogleRegistration);

			if (!_settingManager.GlobalSettings.AllowGoogleRegistration)
			{
				DialogPresenter.ShowAdminAccess().Wait();
				GoToPage(thisPage);
			}
		}

		public void OpenMarketingOffersPage(object executeParam)
		{
			var thisPage = CurrentPage;
			GoToPage(DevicePageType.MarketingOffers);

			if (!_settingManager.GlobalSettings.AllowMarketingOffers)
			{
				DialogPresenter.ShowAdminAccess().Wait();
				GoToPage(thisPage);
			}
		}

		/// <summary>
		/// Checks before navigating; on refusal it re-raises the unchanged CurrentPage so bindings
		/// read it again.
		/// </summary>
		public void OpenLoansPage(object executeParam)
		{
			if (!_settingManager.GlobalSettings.AllowLoans)
			{
				DialogPresenter.ShowAdminAccess().Wait();
				OnPropertyChanged(nameof(CurrentPage));
			}
			else
			{
				GoToPage(DevicePageType.Loans);
			}
		}

		/// <summary>
		/// Hides the market overlay first so the marketing page is not covered.
		/// </summary>
		public void GoToMarketingOffers()
		{
			DeviceMarketControlViewModel.ControlVisible = false;
			GoToPage(DevicePageType.MarketingOffers);
		}

		#endregion

		#endregion

		#region Public methods

		/// <summary>
		/// Matches by serial only, copies the state into the shared DeviceData and notifies State;
		/// null or another serial returns false.
		/// </summary>
		public bool ChangeDeviceStateBy(DeviceData deviceData)
		{
			if (deviceData != null && deviceData.Serial.Equals(Serial))
			{
				DeviceData.State = deviceData.State;
				OnPropertyChanged(nameof(State));
				return true;
			}

			return false;
		}

		/// <summary>
		/// Cancels before disposing the source so token holders see cancellation; after this,
		/// GetCancellationToken throws ObjectDisposedException.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			_cancellationTokenSource.Cancel();
			_cancellationTokenSource.Dispose();

			ClearAllInstalledPackages();
			TransferProcessViewModel.Dispose();
			DeviceMarketControlViewModel.Dispose();
			DeviceBackupAndRecoveryViewModel.Dispose();
			DeviceMarketingOffersViewModel.Dispose();
			PackageAdditionControlViewModel.Dispose();

			DeviceMarketControlViewModel.ChangeControlVisible -= HandleChangeVisibleFullWindowControls;
			PackageAdditionControlViewModel.ChangeControlVisible -= HandleChangeVisibleFullWindowControls;
			PackageAdditionControlViewModel.ChangeControlVisible -= HandleChangeVisibleAdditPackageControl;
			DeviceMarketControlViewModel.InstallationPakagesResultViewModel.ChangeControlVisible -= HandleProcessCompletedEvent;
			TransferProcessViewModel.ProcessChangedEvent -= HandleProcessCompletedEvent;
			PackageAssistantApp.ChangeLocalization -= HandleChangeLocalization;
		}

		public CancellationToken GetCancellationToken()
		{
			return _cancellationTokenSource.Token;
		}

		#endregion

		/// <summary>
		/// While the addition control is visible the market filter handlers are detached; hiding it
		/// reattaches them.
		/// </summary>
		private void HandleChangeVisibleAdditPackageControl(object obj, VisibilityEventArgs args)
		{
			if (args.IsVisible)
			{
				DeviceMarketControlViewModel.ClearFilterHendlers();
			}
			else
			{
				DeviceMarketControlViewModel.SetFilterHendlers();
			}
		}

		/// <summary>
		/// An async void handler: after 100 ms it re-raises IsDevicePageVisible, which reads both
		/// controls whichever raised the event.
		/// </summary>
		private async void HandleChangeVisibleFullWindowControls(object obj, VisibilityEventArgs args)
		{
			await Task.Delay(100);
			OnPropertyChanged(nameof(IsDevicePageVisible));
		}

		/// <summary>
		/// ProcessCompleted mirrors the visibility reported by the result view or the transfer
		/// process.
		/// </summary>
		private void HandleProcessCompletedEvent(object sender, VisibilityEventArgs args)
		{
			ProcessCompleted = args.IsVisible;
		}

		/// <summary>
		/// Item2 tells whether preparation succeeded, and one dialog at most is shown: a failed
		/// source for which ThisIsXiaomi holds gets the named error, else the same test runs on the
		/// target, else a generic error unless canceled. A successful source and a failed target
		/// without ThisIsXiaomi give the generic dialog.
		/// </summary>
		private async Task ShowErrorsAsyncDependsOn(Tuple<AndroidDevice, bool> deviceFrom, Tuple<AndroidDevice, bool> deviceTo, CancellationToken cancellationToken)
		{
			if (!deviceFrom.Item2 && deviceFrom.Item1.ThisIsXiaomi)
			{
				await ErrorDialogBuilder.ShowPreparationErrorAsync(deviceFrom.Item1.Name);
			}
			else if (!deviceTo.Item2 && deviceTo.Item1.ThisIsXiaomi)
			{
				await ErrorDialogBuilder.ShowPreparationErrorAsync(deviceTo.Item1.Name);
			}
			else if (!cancellationToken.IsCancellationRequested)
			{
				await DialogPresenter.ShowPreparationDeviceError();
			}
		}

		#region Starting methods

		/// <summary>
		/// Clears placeholders to empty, zero or null so the gatherer can spot unset fields, then
		/// takes GetDeviceInformationResetEvent, blocking while another gathering runs; follow with
		/// StopGettingDeviceInformation.
		/// </summary>
		public void StartGettingDeviceInformation()
		{
			OnPropertyChanged(nameof(HaveAccessToDevice));

			if (Imei.Equals(DEFAULT_INFO_FIELD))
				Imei = string.Empty;
			if (Imei2.Equals(DEFAULT_INFO_FIELD))
				Imei2 = string.Empty;
			if (PhoneNumber1 == null)
				PhoneNumber1 = string.Empty;
			if (PhoneNumber2 == null)
				PhoneNumber2 = string.Empty;
			if (AndroidVersion.Equals(DEFAULT_INFO_FIELD))
				AndroidVersion = string.Empty;
			if (MaxSdkVersion.Equals(int.MaxValue))
				MaxSdkVersion = 0;
			if (FreeSpace.Equals(double.MaxValue))
				FreeSpace = 0;
			if (Manufacture.Equals(DEFAULT_INFO_FIELD))
				Manufacture = string.Empty;
			if (Model.Equals(DEFAULT_INFO_FIELD))
				Model = string.Empty;
			if (AndroidId.Equals(DEFAULT_INFO_FIELD))
				AndroidId = string.Empty;
			if (Architecture.Equals(DEFAULT_INFO_FIELD))
				Architecture = string.Empty;
			if (SupportedArchitecture != null && SupportedArchitecture.Length == 1 && SupportedArchitecture[0].Equals(DEFAULT_INFO_FIELD))
				SupportedArchitecture = null;
			if (InternalStorage.Equals(DEFAULT_INFO_FIELD))
				InternalStorage = string.Empty;
			if (ExternalStorage.Equals(DEFAULT_INFO_FIELD))
				ExternalStorage = string.Empty;

			GetDeviceInformationResetEvent.WaitOne();
		}

		/// <summary>
		/// Puts placeholders back on fields still empty, but phone numbers return to null, then
		/// marks the device ready and releases the event for waiting installs and analytics.
		/// </summary>
		public void StopGettingDeviceInformation()
		{
			if (string.IsNullOrEmpty(Imei))
				Imei = DEFAULT_INFO_FIELD;
			if (string.IsNullOrEmpty(Imei2))
				Imei2 = DEFAULT_INFO_FIELD;
			if (string.IsNullOrEmpty(PhoneNumber1))
				PhoneNumber1 = null;
			if (string.IsNullOrEmpty(PhoneNumber2))
				PhoneNumber2 = null;
			if (string.IsNullOrEmpty(AndroidVersion))
				AndroidVersion = DEFAULT_INFO_FIELD;
			if (MaxSdkVersion.Equals(0))
				MaxSdkVersion = int.MaxValue;
			if (FreeSpace.Equals(0))
				FreeSpace = double.MaxValue;
			if (string.IsNullOrEmpty(Manufacture))
				Manufacture = DEFAULT_INFO_FIELD;
			if (string.IsNullOrEmpty(Model))
				Model = DEFAULT_INFO_FIELD;
			if (string.IsNullOrEmpty(AndroidId))
				AndroidId = DEFAULT_INFO_FIELD;
			if (string.IsNullOrEmpty(Architecture))
				Architecture = DEFAULT_INFO_FIELD;
			if (SupportedArchitecture == null)
				SupportedArchitecture = new[] { DEFAULT_INFO_FIELD };
			if (string.IsNullOrEmpty(InternalStorage))
				InternalStorage = DEFAULT_INFO_FIELD;
			if (string.IsNullOrEmpty(ExternalStorage))
				ExternalStorage = DEFAULT_INFO_FIELD;

			DeviceIsReadyForWork = true;
			GetDeviceInformationResetEvent.Set();
		}

		/// <summary>
		/// IStartStop: marks a Wi-Fi connection attempt as running; End clears it.
		/// </summary>
		public void Start()
		{
			WifiConnectiongInProcess = true;
		}

		public void End()
		{
			WifiConnectiongInProcess = false;
		}

		public void StartProcess(long allCount)
		{
			// not required
		}

		/// <summary>
		/// Progress callbacks are accepted and ignored.
		/// </summary>
		public void SetStatus(long count, long all, long success)
		{
		}

		public void CompleteProcess(bool result)
		{
		}

		public void SetStatus(string progress)
		{
		}

		/// <summary>
		/// An async void handler: only "PermissionsRequested" shows a box asking to confirm on the
		/// device, and other notifications are ignored.
		/// </summary>
		public async void SendNotification(string notification)
		{
			if (notification.Equals("PermissionsRequested"))
			{
				await ServiceLocator.UIManager.ShowInformationBox(new InformationBoxViewModel()
				{
					Title = Name,
					Message = Localization.PleaseConfirmOnTheDevice,
					ImagePath = AppPaths.GetRequestPermissionsImagePath(CrossLocalization.Current.CurrentCulture.Name),
					ImageHeight = 600,
					ImageWidth = 300
				});
			}
		}

		#endregion

		public void StartTransferProcess(object sender, TransferRequestEventArgs transferDataArgs)
		{
			// Neither task is awaited, so this handler returns at once.
			new Task(() => _analyticsManager.SendEventItem(AnalyticsEventTypeApiModel.TRANSFERDATA)).Start();
			_ = TransferDataAsync(transferDataArgs, TransferProcessViewModel.TransferDataPopupViewModel);
		}

		// Moves the chosen data from the other phone to this one, item by item, as a backup does.
		private async Task TransferDataAsync(TransferRequestEventArgs transferDataArgs, TransferDataPopupViewModel popupViewModel)
		{
			// Moves the rest onto the thread pool before blocking calls such as WaitForUserAnswer.
			await Task.Delay(1).ConfigureAwait(false);
			IDeviceManager deviceManager = ServiceLocator.DeviceManager;
			AndroidDevice fromDevice = transferDataArgs.FromDevice;
			// Order matters: prepareResult[0] belongs to the source and prepareResult[1] to this
			// device.
			var devices = new[] { new Tuple<AndroidDevice, IProcessReporter>(fromDevice, null), new Tuple<AndroidDevice, IProcessReporter>(this, null) };

			popupViewModel.HandleStartTransferEvent();
			CancellationToken cancellationToken = popupViewModel.GetCancellationToken();

			try
			{
				var prepareResult = await deviceManager.PrepareTransferDataParallelAsync(popupViewModel, cancellationToken, devices);
				// A failed preparation shows one dialog and returns, and the finally block still
				// runs the completion step.
				if (!prepareResult.All(result => result))
				{
					await ShowErrorsAsyncDependsOn(Tuple.Create(fromDevice, prepareResult[0]), Tuple.Create(this, prepareResult[1]), cancellationToken);
					return;
				}

				// Operations run in the given order, with cancellation checked before each.
				foreach (DeviceDataType dataType in transferDataArgs.Operations)
				{
					cancellationToken.ThrowIfCancellationRequested();
					DataItemProgress progress = popupViewModel.GetTransferItemBy(dataType);

					switch (dataType)
					{
						case DeviceDataType.Contacts:
							var contacts = await deviceManager.GetContactsAsync(fromDevice, cancellationToken);
							// Data is written only when the read came back with an empty message;
							// otherwise the item is marked failed.
							if (contacts.IsMessageEmpty)
								await deviceManager.SetContactsAsync(this, contacts.Data, cancellationToken, progress);
							else
								progress?.CompleteProcess(false);
							break;
						case DeviceDataType.CallHistory:
							var callHistory = await deviceManager.GetCallHistoryAsync(fromDevice, cancellationToken);
							if (callHistory.IsMessageEmpty)
								await deviceManager.SetCallHistoryAsync(this, callHistory.Data, cancellationToken, progress);
							else
								progress?.CompleteProcess(false);
							break;
						case DeviceDataType.SMS:
							var sms = await deviceManager.GetSMSAsync(fromDevice, cancellationToken, progress);
							if (sms.IsMessageEmpty)
								await deviceManager.SetSMSAsync(this, sms.Data, cancellationToken, progress);
							else
								progress?.CompleteProcess(false);
							break;
						case DeviceDataType.Photo:
							// The media transfers are synchronous calls that hold this task until
							// they return.
							deviceManager.TransferPhoto(fromDevice, this, transferDataArgs.FromToStorages, cancellationToken, progress);
							break;
						case DeviceDataType.Video:
							deviceManager.TransferVideo(fromDevice, this, transferDataArgs.FromToStorages, cancellationToken, progress);
							break;
						case DeviceDataType.Audio:
							deviceManager.TransferMusic(fromDevice, this, transferDataArgs.FromToStorages, cancellationToken, progress);
							break;
						case DeviceDataType.Applications:
							var installedApps = await deviceManager.GetDeviceInstalledApplicationsAsync(fromDevice, cancellationToken);
							// A null list marks the item failed and moves to the next operation.
							if (installedApps == null)
							{
								progress?.CompleteProcess(false);
								break;
							}

							popupViewModel.SetInstalledApksForUser(installedApps.ToArray());
							// Blocks until the user answers, and only apps the user checked are
							// transferred.
							popupViewModel.WaitForUserAnswer();
							deviceManager.TransferApplications(fromDevice, this, installedApps.Where(installedApp => installedApp.IsChecked).ToList(), cancellationToken, progress);
							break;
					}
				}
			}
			catch (OperationCanceledException)
			{
				// Cancellation is logged and swallowed; other exceptions propagate after the
				// finally block.
				ServiceLocator.LoggingManager.WriteLogLocalForDevice(Serial, "Cancel transfer data", Name);
			}
			finally
			{
				// Runs after success, early return, cancellation or error, so both devices always
				// get the completion call.
				await deviceManager.CompleteTransferDataParallelAsync(devices);
				popupViewModel.HandleEndTransferEvent();
			}
		}

		public async Task RebootAsync(CancellationToken cancellationToken)
		{
			await PackageAssistant.DI.ServiceLocator.DeviceManager.RebootAsync(this, cancellationToken);
		}

		/// <summary>
		/// An async void method. When the verify-settings message signals an error the user is
		/// asked, and declining clears SimCards and stops. Otherwise SIM info is read with this
		/// device as reporter; a non-empty message where ThisIsXiaomi holds shows the preparation
		/// dialog, yet SimCards is still set from any returned data, empty when none.
		/// </summary>
		public async void SetSimInfoAsync()
		{
			if (ChangeVerifyAppsOverUSBDisableMessageHaveError)
			{
				if (!(await ErrorDialogBuilder.ShowDataTransferErrorAsync(Name, false)).ContinueButtonWasClicked)
				{
					SimCards = Array.Empty<SimCardInfo>();
					return;
				}
			}

			var getSimInfoResult = await ServiceLocator.DeviceManager.GetSimCardInfoAsync(this, this);

			if (!getSimInfoResult.IsMessageEmpty && ThisIsXiaomi)
			{
				await ErrorDialogBuilder.ShowPreparationErrorAsync(Name);
			}

			SimCards = getSimInfoResult.Data ?? Array.Empty<SimCardInfo>();
		}

		/// <summary>
		/// Runs on its own task and blocks until information gathering ends.
		/// </summary>
		private void SendAllInstallAnalytics(List<InstalledPackageResult> installedPackageResults)
		{
			// waiting for sim, cuid`s and other getting reset
			GetDeviceInformationResetEvent.WaitOne();
			GetDeviceInformationResetEvent.Set();

			// 0 - mean all instalations for current device
			SendAnalytics(installedPackageResults, "0");

			// Keeps only successful installs of APKs tied to a SIM operator.
			var installedOperatorAppResults = installedPackageResults
				.Where(result => !string.IsNullOrEmpty(result.Apk.SimOperator)
					&& result.InstallationResult.Equals(InstallationStatusResult.Successful))
				.ToList();

			// The operator install log is sent only when a cloud credential exists.
			if (_settingManager.GlobalSettings.GoogleCloudCredential.IsExists())
			{
				SendGoogleOperatorAppInstallLog(installedOperatorAppResults);
			}
		}

		/// <summary>
		/// Sends one analytics item per result with the given duration, looking up the device's APK
		/// file again for each.
		/// </summary>
		private void SendAnalytics(List<InstalledPackageResult> installedPackageResults, string duration)
		{
			foreach (var installedPackageResult in installedPackageResults)
			{
				var apkFile = PackageAssistant.DI.ServiceLocator.ApkManager.GetSupportedApkFile(this, installedPackageResult.Apk);

				_analyticsManager.SendAnalyticsItem(
						device: this,
						apk: installedPackageResult.Apk,
						apkFile: apkFile,
						duration: duration,
						mEvent: NeedToRestoreBackup ? "Restore Backup" : "Install",
						installStatus: installedPackageResult.InstallationResult.ToString());
			}
		}

		/// <summary>
		/// Sends one operator-app item per successful operator install.
		/// </summary>
		private void SendGoogleOperatorAppInstallLog(List<InstalledPackageResult> installedOperatorAppResults)
		{
			foreach (var installedOperatorAppResult in installedOperatorAppResults)
			{
				_analyticsManager.SendGoogleOperatorAppInstallInfoItem(this, installedOperatorAppResult.Apk);
			}
		}
	}

}
