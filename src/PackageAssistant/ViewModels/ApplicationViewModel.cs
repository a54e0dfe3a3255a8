/*
 * Runs the main application view model: login and logout, page navigation, the list of connected
 * Android devices, hourly diagnostics and the daily minute-of-silence timers. LoginAsync drives
 * start-up in a fixed order: authorization, navigation, package loading, diagnostic scheduling,
 * settings and filters, device monitoring, earnings, warnings and silence timers. Device manager
 * events add and remove AndroidDevice items on the UI thread, and the collection-changed handler
 * then wires each item's click and exclude events and picks the selected device page. Diagnostics
 * run on a timer thread, share one cancellation token source with LogoutAsync, and report progress
 * through DiagnosticMessage. Settings and filter events are turned into property-change
 * notifications for the bound view.
 */
using App;
using MVVMBase;
using PackageAssistant;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.Api.Models;
using PackageAssistant.Data.Enums;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.ViewModels
{
    public class ApplicationViewModel : PackageAssistantBaseViewModel
    {
        /// <summary>
        /// The minute-of-silence timers are scheduled only when the current user's OperatorIds
        /// contain this value.
        /// </summary>
        private const long SilenceOperatorId = 3529;

        private readonly ICloudStorageManager _cloudStorageManager;
        private readonly ILocalDriveManager _localDriveManager;
        private readonly ISettingManager _settingManager;
        private readonly ILoggingManager _loggingManager;
        private readonly IUIManager _uIManager;
        private readonly IApkManager _apkManager;
        private readonly IFiltersManager _filtersManager;
        private readonly IDeviceManager _deviceManager;
        private readonly IAnalyticsManager _analyticsManager;
        private readonly IMarketingManager _marketingManager;
        private readonly IPlayerManager _playerManager;
        /// <summary>
        /// All diagnostic steps read this source's token. LogoutAsync cancels it, and RunDiagnostic
        /// swaps in a fresh source after a cancelled run so the next hourly run is not cancelled
        /// from the start.
        /// </summary>
        private CancellationTokenSource _diagnosticCancellationTokenSource;
        /// <summary>
        /// Keeps StartDeviceMonitoringAsync from subscribing to device events twice and keeps
        /// LoginAsync from restarting monitoring that is already running.
        /// </summary>
        private bool _devicesIsMonitoring;
        /// <summary>
        /// Fires daily, five minutes before the silence time, to show the start dialog. Disposed
        /// and rebuilt on each silence-time change and disposed on logout.
        /// </summary>
        private Timer _minuteOfSilenceWarningTimer;
        private Timer _minuteOfSilenceTimer;
        private Timer _diagnosticTimer;
        /// <summary>
        /// Serials added here through a device's exclude action are skipped by AddDevice, so an
        /// excluded device does not come back when the device manager reports it again. This class
        /// adds entries but does not remove them.
        /// </summary>
        public List<String> ExcludedAndroidSerials = new List<String>();

        /// <summary>
        /// Only stores the managers and subscribes to their change events. Device monitoring, and
        /// the subscription to AndroidViewModels.CollectionChanged, start later in
        /// StartDeviceMonitoringAsync.
        /// </summary>
        public ApplicationViewModel(
            ICloudStorageManager cloudStorageManager,
            ILocalDriveManager localDriveManager,
            ISettingManager settingManager,
            ILoggingManager loggingManager,
            IUIManager uIManager,
            IApkManager apkManager,
            IFiltersManager filtersManager,
            IDeviceManager deviceManager,
            IAnalyticsManager analyticsManager,
            IMarketingManager marketingManager,
            IPlayerManager playerManager)
        {
            _cloudStorageManager = cloudStorageManager;
            _localDriveManager = localDriveManager;
            _settingManager = settingManager;
            _loggingManager = loggingManager;
            _uIManager = uIManager;
            _apkManager = apkManager;
            _filtersManager = filtersManager;
            _deviceManager = deviceManager;
            _analyticsManager = analyticsManager;
            _marketingManager = marketingManager;
            _playerManager = playerManager;

            _diagnosticCancellationTokenSource = new CancellationTokenSource();
            _devicesIsMonitoring = false;
            CurrentPage = ApplicationPage.Login;
            AndroidViewModels = new ObservableCollection<AndroidDevice>();
            PossibleEarningPerMonth = new Dictionary<string, double>();

            _cloudStorageManager.UserAuthorizedStatusChanged += HendleUserIsAuthorizedChangedEvent;
            _cloudStorageManager.UserAuthenticatedStatusChanged += HendleUserIsAuthenticatedChangedEvent;
            _filtersManager.GlobalFiltersChangedEvent += HandleGlobalFiltersChangedEvent;
            _filtersManager.LocalFiltersChangedEvent += HandleLocalFiltersChangedEvent;
            _settingManager.EnableLocalPackagesChanged += HandleEnableLocalPackagesChangedEvent;
            _settingManager.AllowDevicesToConnectToWiFiChanged += HandleAllowDevicesToConnectToWiFiChangedEvent;
            _settingManager.AllowLoansChanged += HandleAllowLoansChangedEvent;
            _settingManager.AllowGeoActivityChanged += HandleAllowGeoActivityChangedEvent;
            _settingManager.MinuteOfSilenceTimeChanged += HandleMinuteOfSilenceTimeChangedEvent;
            _settingManager.SaveClientPhoneNumbersChanged += HandleSaveClientPhoneNumbersChangedEvent;
        }

        #region Events

        /// <summary>
        /// Raised at the end of every collection change, after the selected device and page have
        /// been updated.
        /// </summary>
        public event EventHandler<EventArgs> ConnectedDevicesListChanged;

        #endregion

        #region Properties

        public ApplicationPage CurrentPage { get => GetValue<ApplicationPage>(); set => SetValue(value); }
        
        public string Background { get => GetValue<string>(); set => SetValue(value); }
        
        public Dictionary<string, double> PossibleEarningPerMonth { get => GetValue<Dictionary<string, double>>(); set => SetValue(value); }

        public bool LoginIsRunning { get; private set; }
        
        public string MainProcessMassage { get => GetValue<string>(); set => SetValue(value); }

        public bool IsPreparing { get => GetValue<bool>(); set => SetValue(value); }
        public bool DiagnosticsIsRunning { get => GetValue<bool>(); set => SetValue(value); }
        public string DiagnosticMessage { get => GetValue<string>(); set => SetValue(value); }

        public PackageAssistantBaseViewModel CurrentPageViewModel { get => GetValue<PackageAssistantBaseViewModel>(); set => SetValue(value); }

        private bool IsOnline => _cloudStorageManager.IsOnline;

        /// <summary>
        /// Re-read whenever CurrentPage changes, so the email shown updates after login or logout
        /// navigation.
        /// </summary>
        [DependsOnProperty(nameof(CurrentPage))]
        public string UserEmail => _cloudStorageManager.EmailFromUserCredentials;

        #region Device Panel

        public ObservableCollection<AndroidDevice> AndroidViewModels { get; private set; }
        /// <summary>
        /// Notified from AndroidViewModels_CollectionChanged, because the collection itself is not
        /// a tracked property.
        /// </summary>
        public bool HasAnyDevices => !AndroidViewModels.Count.Equals(0);

        #endregion

        public bool UserIsAuthorized => _cloudStorageManager.UserIsAuthorized;

        #region Settings

        public IReadOnlyCollection<GlobalApkFilter> ApkFilters => _filtersManager.GetAllGlobalFilters();

        public IReadOnlyCollection<BaseApkFilter> LocalApkFilters => _filtersManager.GetAllLocalFilters();

        /// <summary>
        /// Needs both an authenticated user and at least one device. The authentication event
        /// handler notifies it separately.
        /// </summary>
        [DependsOnProperty(nameof(HasAnyDevices))]
        public bool ShowDevicePanel => _cloudStorageManager.UserIsAuthenticated && HasAnyDevices;

        public bool MoreThenOneDevice => AndroidViewModels.Count > 1;

        public bool EnableLocalPackages => _settingManager.GlobalSettings.AllowLocalPackages;

        /// <summary>
        /// All three conditions must hold. GetWiFiConnectionToolTip checks the same conditions in
        /// the same order to explain which one failed.
        /// </summary>
        public bool AllowDevicesToConnectToWiFi => _settingManager.GlobalSettings.AllowDevicesToConnectToWiFi
            && _settingManager.LocalSettings.IsNeedConnectDeviceToInternet
            && !string.IsNullOrEmpty(_settingManager.LocalSettings.WiFiSettings.nSSID);
        
        public bool AllowLoans => _settingManager.GlobalSettings.AllowLoans;
        public bool AllowGeoActivity => _settingManager.GlobalSettings.AllowGeoActivity;
        
        public bool SaveClientPhoneNumbers => _settingManager.GlobalSettings.SaveClientPhoneNumbers;
        
        public string ConnectToWiFiToolTip => GetWiFiConnectionToolTip();

        #endregion

        #endregion

        #region Public

        /// <summary>
        /// The view model is assigned before the page so that the page host sees the right view
        /// model when CurrentPage changes.
        /// </summary>
        public void GoToPage(ApplicationPage page, PackageAssistantBaseViewModel viewModel = null)
        {
            CurrentPageViewModel = viewModel;
            // The page host takes a new view model when the same page is announced again.
            if (CurrentPage == page && viewModel != null)
                OnPropertyChanged(nameof(CurrentPage));
            CurrentPage = page;
        }

        /// <summary>
        /// Returns false only when online authorization fails, and in that case it stays on the
        /// Login page. Offline mode skips authorization, settings, filters, device monitoring and
        /// earnings, and returns right after scheduling diagnostics.
        /// </summary>
        public async Task<bool> LoginAsync(bool offlineMode = false, bool silenceMode = false)
        {
            // In offline mode authorization counts as successful without any call to the cloud
            // storage manager.
            bool successfulAuthorization = offlineMode;
            
            if (!offlineMode)
            {
                successfulAuthorization = await _cloudStorageManager.PrepareToUserAuthorizationAsync(silenceMode);
            }
            
            if (!successfulAuthorization)
            {
                GoToPage(ApplicationPage.Login);
                return false;
            }
            
            GoToPage(ApplicationPage.NoDevices);
            
            DI.ServiceLocator.UpdateManager.StartCheckUpdateTimer();
            
            _cloudStorageManager.FindLastUploadedPackageFile(true);
            
            // Loads packages before the first diagnostic run, because RescheduleDiagnostic starts
            // a run at once.
            await _apkManager.GetPackagesFromWinApkLoadToLocalDrive(silenceMode);

            RescheduleDiagnostic();

            if (offlineMode)
            {
                GoToPage(ApplicationPage.NoDevices);
                return true;
            }

            // Global settings are refreshed before the filters, because the local filter update
            // takes the AllowLocalPackages flag from them.
            await _settingManager.UpdateGlobalSettingsAsync();
            await _filtersManager.UpdateLocalApkFiltersAsync(_settingManager.GlobalSettings.AllowLocalPackages);
            await _filtersManager.UpdateGlobalApkFiltersAsync();
            await _marketingManager.LetDictionariesAsync();

            GoToPage(ApplicationPage.NoDevices);

            // This guard keeps a repeated login from attaching the device handlers again.
            if (!_devicesIsMonitoring)
                await StartDeviceMonitoringAsync();
            
            await SetPossibleEarningPerMonthAsync();

            _localDriveManager.ClearAllTempFolders();

            await ShowLoginWarningsAsync();

            // Calling the handler directly schedules the silence timers from the current user's
            // settings without waiting for a change event.
            HandleMinuteOfSilenceTimeChangedEvent(_settingManager, null);
            
            return true;
        }

        /// <summary>
        /// Replaces any existing timer, so calling this on each login leaves only one hourly
        /// diagnostic schedule.
        /// </summary>
        private void RescheduleDiagnostic()
        {
            StopDiagnosticTimer();
            // Due time 0 starts the first run immediately on a thread-pool thread. Wait blocks
            // that thread until the run ends, and a tick that arrives during a run returns at once
            // because of the DiagnosticsIsRunning check.
            _diagnosticTimer = new Timer(state => { RunDiagnostic().Wait(); }, null, 0L,
                AppConfig.OneHourInMilliseconds);
        }

        private void StopDiagnosticTimer()
        {
            if (_diagnosticTimer != null)
            {
                // Stopping further ticks before Dispose prevents new callbacks. A run already in
                // progress still completes.
                _diagnosticTimer.Change(Timeout.Infinite, 0);
                _diagnosticTimer.Dispose();
                _diagnosticTimer = null;
            }
        }

        private object _diagnosticLock = new object();

        /// <summary>
        /// Runs under the re-entry guard: analytics, player media, company logo, marketing offers,
        /// then APKs. Any exception stops the remaining steps, is logged, and the flag is still
        /// cleared so the next hourly tick can run.
        /// </summary>
        private async Task RunDiagnostic()
        {
            // The check and the set happen under one lock, so two overlapping timer ticks cannot
            // both start a run.
            lock (_diagnosticLock)
            {
                if (DiagnosticsIsRunning)
                {
                    return;
                }
                else
                {
                    DiagnosticsIsRunning = true;
                    _loggingManager.WriteLogLocal("Diagnostic is runing");
                }
            }

            try
            {
                // Nothing here is awaited, so the media step starts without waiting for the cached
                // analytics to be sent.
                SendCachedAnalyticsAndStats();
                await RunPlayerMediaDiagnosticAsync();
                await RunCompanyLogoDiagnostics();
                await RunMarketingOffersDiagnosticAsync();
                await RunApkDiagnosticsAsync();
                _loggingManager.WriteLogLocal("Diagnostic is completed successfully");
            }
            catch (Exception exception)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(exception, null, nameof(RunDiagnostic)), true);
            }

            // After LogoutAsync cancels the run, the cancelled source is disposed and replaced
            // here, before the flag is cleared.
            if (_diagnosticCancellationTokenSource.IsCancellationRequested)
            {
                _diagnosticCancellationTokenSource.Dispose();
                _diagnosticCancellationTokenSource = new CancellationTokenSource();
            }

            lock (_diagnosticLock)
            {
                DiagnosticsIsRunning = false;
            }
        }

        /// <summary>
        /// The cloud logo is loaded only when clearing the folder returns a non-empty icon path.
        /// </summary>
        private async Task RunCompanyLogoDiagnostics()
        {
            DiagnosticMessage = Localization.ClearCompanyLogoFolder;

            var companyIconPath = await _localDriveManager.ClearCompanyLogoFolderAsync((p) =>
            {
                ClearCompanyLogoFolder(p);
                return Task.CompletedTask;
            }, _diagnosticCancellationTokenSource.Token);

            if (!string.IsNullOrEmpty(companyIconPath))
                await _cloudStorageManager.LoadCompanyLogo(_diagnosticCancellationTokenSource.Token);
        }

        /// <summary>
        /// Clears and checks local package files, gathers the APKs on connected devices, makes sure
        /// their icons exist, and publishes the filtered market. It then downloads missing files,
        /// checking each downloaded batch for corruption, and finally deletes corrupted files on
        /// disk. Cancellation is checked after the device query and after the downloads.
        /// </summary>
        private async Task RunApkDiagnosticsAsync()
        {
            DiagnosticMessage = Localization.ClearPackagesFolder;

            await _localDriveManager.ClearPackagesFolderAsync((p) =>
            {
                ClearPackagesFolder(p);
                return Task.CompletedTask;
            });

            DiagnosticMessage = Localization.LookingForCorruptedApkFiles;

            await _localDriveManager.TryToFindUnpackedApksAsync((p) =>
            {
                LookingForCorruptedApkFiles(p);
                return Task.CompletedTask;
            }, _diagnosticCancellationTokenSource.Token);

            List<Apk> installedApks = null;
            List<Apk> apksWithoutIcons = null;
            string localPackagesFolder = _settingManager.LocalSettings.LocalPackagesFolder;

            // The device list is the base for both the icon check and the final deletion of
            // corrupted files.
            installedApks = await _deviceManager.GetAvailableApksFromConnectedDevicesAsync();

            if (_diagnosticCancellationTokenSource.IsCancellationRequested)
                return;

            // Only APKs with a null or empty IconPath are passed to the icon check.
            apksWithoutIcons = installedApks.Where(x => string.IsNullOrEmpty(x.IconPath)).ToList();

            // Globally filtered APKs come first. Local-folder APKs are added only when a user
            // exists, has local filters on, and has a local packages folder set.
            var actuallyApks = new List<Apk>(_filtersManager.GetApksByGlobalFilters(installedApks, false));

            if (_settingManager.LocalSettings.CurrentUser != null &&
                _settingManager.LocalSettings.CurrentUser.IsLocalFiltersApply &&
                !string.IsNullOrEmpty(localPackagesFolder))
            {
                actuallyApks.AddRange(_filtersManager.GetApksByLocalFilters(await _localDriveManager
                    .GetApksFromLocalFolderAsync(localPackagesFolder, true, true, _diagnosticCancellationTokenSource.Token,ClearPackagesFolder)));
            }

            // Проверка на наличие иконок для установленных приложений
            var task = Task.Factory.StartNew(() => _cloudStorageManager.EnsureIconsExistsFor(apksWithoutIcons, 
                _diagnosticCancellationTokenSource.Token), TaskCreationOptions.LongRunning);
            _loggingManager.WriteLogLocal("Waiting the end of ensure existing icons for apks");
            await task;

            // The market is set on the UI thread because views bind to it.
            PackageAssistantBaseViewModel.RunOnUiThread(() => _apkManager.SetNewMarket(actuallyApks));

            DiagnosticMessage = Localization.ApkDownload;
            // CheckFilesWithUploadedPackage is passed as the callback for downloaded APKs, so
            // their corruption flags are set before DeleteUnverifiedApkFiles reads them.
            await _cloudStorageManager.EnsureFilesExistsForApkAsync(actuallyApks,
                _diagnosticCancellationTokenSource.Token, (p) =>
                {
                    ApkDownload(p);
                    return Task.CompletedTask;
                }, CheckFilesWithUploadedPackage);

            if (_diagnosticCancellationTokenSource.IsCancellationRequested)
                return;

            // Corruption is checked against every APK found on the devices, not just the filtered
            // market.
            DeleteUnverifiedApkFiles(installedApks);
            
            _loggingManager.WriteLogLocal("Check of missing files has been finished");
        }

        /// <summary>
        /// Skipped entirely unless loans are allowed. The offers shown are the existing offers that
        /// are also full-access offers, plus all public offers.
        /// </summary>
        private async Task RunMarketingOffersDiagnosticAsync()
        {
            if (!_settingManager.GlobalSettings.AllowLoans)
                return;

            var existingOffers = _marketingManager.GetExistingOffers();
            var publicOffers = _marketingManager.GetPublicOffers();
            var fullAccessOffer = _marketingManager.GetFullAccessOffers();

            // This inner join on Uid keeps only the existing offers that also appear among the
            // full-access offers.
            var offersToUpdate = existingOffers
                .Join(fullAccessOffer, e => e.Uid, f => f.Uid, (e, f) => e).ToList();
            offersToUpdate.AddRange(publicOffers);

            // The icon path is used both to decide which files the folder cleanup keeps and to
            // check for missing icons afterwards.
            Func<MarketingOffer, string> localPathProvider = offer => offer.IconPath;

            PackageAssistantBaseViewModel.RunOnUiThread(() =>
                _marketingManager.SetOffersAndRewardsFromList(offersToUpdate));

            DiagnosticMessage = Localization.ClearOfferIconsFolder;

            await _localDriveManager.ClearOfferIconsFolderAsync(existingOffers.Select(localPathProvider), (p) =>
            {
                ClearOfferIconsFolder(p);
                return Task.CompletedTask;
            }, _diagnosticCancellationTokenSource.Token);

            if (_diagnosticCancellationTokenSource.IsCancellationRequested)
                return;

            // An existing offer needs its icon loaded when no file is at its IconPath after the
            // cleanup.
            var offersWithoutIcons = existingOffers.Where((offer) => !File.Exists(localPathProvider(offer))).ToList();
            
            if (offersWithoutIcons.Count > 0)
            {
                await _cloudStorageManager.LoadMarketingOfferIconsAsync(offersWithoutIcons, 
                    _diagnosticCancellationTokenSource.Token);
            }
        }

        private async Task RunPlayerMediaDiagnosticAsync()
        {
            if (!_settingManager.GlobalSettings.AllowPlayer)
                return;

            DiagnosticMessage = Localization.PlayerMediaFilesLoading;

            await _playerManager.RefreshMedia();
        }

        #endregion

        #region Private

        /// <summary>
        /// Multiplies each accessible reward by this month's connected-phone count. For example, a
        /// reward "A" of 2.5 with 10 phones gives "A" = 25. On an OfflineException the error is
        /// logged and an empty dictionary is published.
        /// </summary>
        private async Task SetPossibleEarningPerMonthAsync()
        {
            var possibleEarningPerMonth = new Dictionary<string, double>();

            try
            {
                var numberOfConnectedPhonesPerMonth = await _cloudStorageManager.GetNumberOfConnectedPhonesPerCurrentMonthAsync();

                EnumerableExtensions.ForEachEntry(_marketingManager.GetAccessibleRewards(),
                    (accessibleEarning) =>
                    {
                        if (possibleEarningPerMonth.ContainsKey(accessibleEarning.Key))
                        {
                            possibleEarningPerMonth[accessibleEarning.Key] *= numberOfConnectedPhonesPerMonth;
                            return;
                        }

                        possibleEarningPerMonth.Add(accessibleEarning.Key,
                            accessibleEarning.Value * numberOfConnectedPhonesPerMonth);
                    });
            }
            catch (OfflineException cloudStorageException)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(cloudStorageException, null, 
                    nameof(SetPossibleEarningPerMonthAsync)), true);
            }

            // A new dictionary is assigned rather than the old one modified, so the property
            // setter raises a change for the bound view.
            PackageAssistantBaseViewModel.RunOnUiThread(() =>
            {
                PossibleEarningPerMonth = possibleEarningPerMonth;
            });
        }

        /// <summary>
        /// Runs on the device manager's thread, so the add is moved to the UI thread, where the
        /// collection-changed handler runs.
        /// </summary>
        private void AddDevice(object sender, DeviceEventArgs args)
        {
            if (ExcludedAndroidSerials.Contains(args.Device.Serial))
                return;
            
            PackageAssistantBaseViewModel.RunOnUiThread(() => AndroidViewModels.Add(args.Device));
        }

        private void RemoveDevice(object sender, DeviceEventArgs args)
        {           
            PackageAssistantBaseViewModel.RunOnUiThread(() => AndroidViewModels.Remove(args.Device));
        }

        #region Event handlers

        /// <summary>
        /// When items are added and only one device is present, that device is selected. When the
        /// selected device is removed and others remain, the first device is selected. With no
        /// devices left the NoDevices page is shown. Each added device gets click and exclude
        /// handlers, and each removed device loses them.
        /// </summary>
        private void AndroidViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(HasAnyDevices));
            OnPropertyChanged(nameof(MoreThenOneDevice));

            // Without these subscriptions, clicking or excluding a device would not reach this
            // view model.
            if (e.NewItems != null)
                foreach (AndroidDevice newItem in e.NewItems)
                {
                    newItem.IWasClicked += HandleAndroidDeviceClickEvent;
                    newItem.ExcludeWasClicked += HandleAndroidDeviceExcludeEvent;
                }

            // A change without old items, such as an add, auto-selects only when it leaves exactly
            // one device.
            if (e.OldItems == null)
            {
                if (AndroidViewModels.Count == 1)
                {
                    HandleAndroidDeviceClickEvent(this, new DeviceEventArgs(AndroidViewModels.First()));
                }
            }
            else
            {
                bool isDeletedDeviceSelected = false;

                foreach (AndroidDevice oldItem in e.OldItems)
                {
                    oldItem.IWasClicked -= HandleAndroidDeviceClickEvent;
                    oldItem.ExcludeWasClicked -= HandleAndroidDeviceExcludeEvent;
                    
                    // The flag reflects the last item in OldItems. Remove events from this class
                    // carry a single device.
                    isDeletedDeviceSelected = (oldItem == CurrentPageViewModel);
                }

                if (isDeletedDeviceSelected && AndroidViewModels.Count >= 1)
                {
                    HandleAndroidDeviceClickEvent(this, new DeviceEventArgs(AndroidViewModels.First()));
                }
            }

            if (AndroidViewModels.Count == 0)
            {
                GoToPage(ApplicationPage.NoDevices);
            }
            
            ConnectedDevicesListChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Switching devices clears the APK selection and the previous device's market handlers
        /// before the new device is checked and shown. Clicking the device already shown only
        /// re-checks it.
        /// </summary>
        private void HandleAndroidDeviceClickEvent(object sender, DeviceEventArgs args)
        {
            // The collection-changed handler passes this view model as sender, so that call takes
            // the switching branch unless this view model is itself the current page view model.
            if (CurrentPageViewModel != sender)
            {
                _apkManager.ClearAllSelected();

                if (CurrentPageViewModel != null)
                {
                    if (CurrentPageViewModel is AndroidDevice device)
                    {
                        device.ClearMarketHendlers();
                        device.IsChecked = false;
                    }
                    
                }

                args.Device.IsChecked = true;
                args.Device.SetMarketHendlers();

                GoToPage(ApplicationPage.Device, args.Device);
            }
            else
            {
                args.Device.IsChecked = true;
            }
        }

        /// <summary>
        /// The serial is recorded before removal so that a later connect event for the same device
        /// is ignored by AddDevice.
        /// </summary>
        private void HandleAndroidDeviceExcludeEvent(object sender, DeviceEventArgs args)
        {
            ExcludedAndroidSerials.Add(args.Device.Serial);
            RemoveDevice(sender, args);
        }

        private void HendleUserIsAuthorizedChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(UserIsAuthorized));
        }

        private void HendleUserIsAuthenticatedChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ShowDevicePanel));

        }

        private void HandleEnableLocalPackagesChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(EnableLocalPackages));
        }
        
        private void HandleAllowDevicesToConnectToWiFiChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AllowDevicesToConnectToWiFi));
            OnPropertyChanged(nameof(ConnectToWiFiToolTip));
        }

        private void HandleAllowLoansChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AllowLoans));
        }
        
        private void HandleAllowGeoActivityChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(AllowGeoActivity));
        }

        private void HandleSaveClientPhoneNumbersChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(SaveClientPhoneNumbers));
        }
        
        /// <summary>
        /// Rebuilds both silence timers from the current user's time of day. If the time is zero or
        /// the user lacks SilenceOperatorId, the timers are only cleared. Both timers repeat every
        /// day.
        /// </summary>
        private void HandleMinuteOfSilenceTimeChangedEvent(object sender, EventArgs args)
        {
            var currentUser = _settingManager.LocalSettings.CurrentUser;
            var minuteOfSilenceTime = currentUser.MinuteOfSilenceTime;

            _minuteOfSilenceWarningTimer?.Dispose();
            _minuteOfSilenceTimer?.Dispose();
            
            if (minuteOfSilenceTime == TimeSpan.Zero || !currentUser.OperatorIds.Contains(SilenceOperatorId))
            {
                _minuteOfSilenceWarningTimer = null;
                _minuteOfSilenceTimer = null;
                return;
            }

            // Seconds are set to zero, so the target is the exact hour and minute today, in the
            // same DateTimeKind as now.
            var now = DateTime.Now;
            var minuteOfSilenceTimeOfToday = new DateTime(now.Year, now.Month, now.Day, 
                minuteOfSilenceTime.Hours, minuteOfSilenceTime.Minutes, 0,
                now.Kind);

            // A time already passed today moves to tomorrow. For example, at 12:30 with a 12:00
            // setting the target becomes 12:00 tomorrow, 23h30m away.
            if (now >= minuteOfSilenceTimeOfToday)
            {
                minuteOfSilenceTimeOfToday = minuteOfSilenceTimeOfToday.AddDays(1);
            }
            
            TimeSpan timeBeforeMinuteOfSilence = minuteOfSilenceTimeOfToday - now;

            TimeSpan timeBefore5MinuteOfSilence = timeBeforeMinuteOfSilence.Subtract(TimeSpan.FromMinutes(5));

            // When the silence time is less than five minutes away, the warning moves a day ahead.
            // For example, at 11:58 with a 12:00 setting, 2m − 5m = −3m, plus one day gives
            // 23h57m.
            if (timeBefore5MinuteOfSilence < TimeSpan.Zero)
            {
                timeBefore5MinuteOfSilence = timeBefore5MinuteOfSilence.Add(TimeSpan.FromDays(1));
            }

            _minuteOfSilenceWarningTimer = new Timer(state =>
            {
                // Runs on a timer thread and blocks it until the start dialog task ends.
                DialogPresenter.ShowSilenceStart(5).Wait();
            }, null, timeBefore5MinuteOfSilence, TimeSpan.FromDays(1));
            
            _minuteOfSilenceTimer = new Timer(state =>
            {
                _uIManager.ShowMinuteOfSilenceInfoBoxAsync();
            }, null, timeBeforeMinuteOfSilence, TimeSpan.FromDays(1));
        }
        
        private void HandleGlobalFiltersChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(ApkFilters));
        }

        private void HandleLocalFiltersChangedEvent(object sender, EventArgs args)
        {
            OnPropertyChanged(nameof(LocalApkFilters));
        }

        #endregion

        /// <summary>
        /// Logs out first, then stops device monitoring and all timers. A diagnostic still in
        /// progress is cancelled so its steps return at their next cancellation check, and
        /// RunDiagnostic then replaces the token source.
        /// </summary>
        public async Task LogoutAsync()
        {
            await _cloudStorageManager.LogoutAsync();
            await StopDeviceMonitoringAsync();
            StopDiagnosticTimer();
            _minuteOfSilenceWarningTimer?.Dispose();
            _minuteOfSilenceTimer?.Dispose();

            if (DiagnosticsIsRunning)
            {
                _diagnosticCancellationTokenSource.Cancel();
            }

            IsPreparing = false;
            GoToPage(ApplicationPage.Login);
        }

        #region Device Panel

        /// <summary>
        /// Handlers are attached before monitoring starts, so devices reported right away are
        /// caught. If the device manager fails to start, StopDeviceMonitoringAsync detaches the
        /// handlers again and the method returns false.
        /// </summary>
        public async Task<bool> StartDeviceMonitoringAsync()
        {
            if (_devicesIsMonitoring)
                return true;

            AndroidViewModels.CollectionChanged += AndroidViewModels_CollectionChanged;
            _deviceManager.DeviceConnected += AddDevice;
            _deviceManager.DeviceDisconnected += RemoveDevice;
            _devicesIsMonitoring = await _deviceManager.StartDeviceMonitoringAsync(3);

            if (!_devicesIsMonitoring)
                await StopDeviceMonitoringAsync();

            return _devicesIsMonitoring;
        }

        public async Task StopDeviceMonitoringAsync()
        {
            AndroidViewModels.CollectionChanged -= AndroidViewModels_CollectionChanged;
            _deviceManager.DeviceConnected -= AddDevice;
            _deviceManager.DeviceDisconnected -= RemoveDevice;
            // A fresh collection drops all devices without raising removal events for each one.
            // The explicit notification is needed because this property is not backed by SetValue.
            AndroidViewModels = new ObservableCollection<AndroidDevice>();
            OnPropertyChanged(nameof(AndroidViewModels));
            await _deviceManager.StopDeviceMonitoringAsync();
            _devicesIsMonitoring = false;
        }

        /// <summary>
        /// Returns a snapshot list, so callers can enumerate it while devices connect or
        /// disconnect.
        /// </summary>
        public List<AndroidDevice> GetAllDevicesCopy()
        {
            return AndroidViewModels.ToList();
        }

        #endregion

        /// <summary>
        /// Progress callbacks like this one append the percentage to the step text. For example, 42
        /// gives the clear-logo text followed by " 42%".
        /// </summary>
        private void ClearCompanyLogoFolder(int persantage)
        {
            DiagnosticMessage = $"{Localization.ClearCompanyLogoFolder}{string.Format(" {0}%", persantage)}";
        }

        private void ClearPackagesFolder(int persantage)
        {
            DiagnosticMessage = $"{Localization.ClearPackagesFolder}{string.Format(" {0}%", persantage)}";
        }

        private void LookingForCorruptedApkFiles(int persantage)
        {
            DiagnosticMessage =
                $"{Localization.LookingForCorruptedApkFiles}{string.Format(" {0}%", persantage)}";
        }

        private void ApkDownload(int persantage)
        {
            DiagnosticMessage = $"{Localization.ApkDownload}{string.Format(" {0}%", persantage)}";
        }

        private void ClearOfferIconsFolder(int persantage)
        {
            DiagnosticMessage = $"{Localization.ClearOfferIconsFolder}{string.Format(" {0}%", persantage)}";
        }

        /// <summary>
        /// Returns the message for the first failing condition of AllowDevicesToConnectToWiFi. The
        /// administrator hint appears only when the global setting is off.
        /// </summary>
        private string GetWiFiConnectionToolTip()
        {
            if (!_settingManager.GlobalSettings.AllowDevicesToConnectToWiFi)
            {
                return $"{Localization.AutoConnectionOfDevicesToWiFiIsDisabled}{Environment.NewLine}{Localization.ToAccessThisFunctionalityContactYourAdministrator}";
            }
            else if (!_settingManager.LocalSettings.IsNeedConnectDeviceToInternet)
            {
                return Localization.AutoConnectionOfDevicesToWiFiIsDisabled;
            }
            else if (string.IsNullOrEmpty(_settingManager.LocalSettings.WiFiSettings.nSSID))
            {
                return $"{Localization.WiFiSettingsNotConfigured}";
            }
            
            return Localization.AutoConnectionOfDevicesToWiFiIsEnabled;
        }
        
        /// <summary>
        /// Shown at login when the current user has no sales point ID.
        /// </summary>
        private async Task ShowLoginWarningsAsync()
        {
            if (string.IsNullOrEmpty(_settingManager.LocalSettings.CurrentUser.SalesPointId))
            {
                await DialogPresenter.ShowSalesPointFailure();
            }
        }

        /// <summary>
        /// Runs as the download callback: it sets the corruption state of each downloaded APK,
        /// using the shared diagnostic token, then saves the download info locally.
        /// </summary>
        private void CheckFilesWithUploadedPackage(List<Apk> downloadedApks)
        {
            downloadedApks.ForEach(apk => apk.CheckForCorruption(_diagnosticCancellationTokenSource.Token));
            _apkManager.SaveApkFilesDownloadInfoLocal();
        }

        // Broken APK files are removed, so the next synchronization downloads them again.
        private void DeleteUnverifiedApkFiles(List<Apk> apks)
        {
            foreach (var apkFile in apks.SelectMany(apk => apk.FileList).Where(apkFile => apkFile.IsCorrupted))
            {
                File.Delete(apkFile.MyDownloadPath);
                // The file is checked again after deletion, so its corruption state reflects that
                // the file is gone.
                apkFile.CheckForCorruption();
            }
        }

        /// <summary>
        /// The analytics send is started but not awaited, and player stats are sent right after.
        /// </summary>
        private void SendCachedAnalyticsAndStats()
        {
            _analyticsManager.TrySendCachedAnalyticsAsync();
            _playerManager.SendAvailableStats();
        }

        #endregion
    }
}
