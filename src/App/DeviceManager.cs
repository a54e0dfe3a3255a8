/*
 * The device layer: starts the adb host, follows the phones plugged in, reads their properties,
 * storages and settings through shell commands, runs apps and the Google registration test, and
 * talks to the phone-side helper app (contacts, call log, SMS, media and app lists, SIM cards)
 * through a port forwarded to it. Phone-to-phone copies go through a file in the work temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using PackageAssistant.Data.Enums;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;

using SharpAdbClient;
using SharpAdbClient.DeviceCommands;

namespace App
{
    public class DeviceManager : IDeviceManager
    {
        private const string HelperPackage = "com.example.as.apkinstallhelper";
        private const string HelperTestPackage = HelperPackage + ".test";
        private const string HelperActivity = HelperPackage + "/.MainActivity";
        private const string HelperApkFileName = "apkinstallhelper.apk";
        private const string HelperTestApkFileName = "apkinstallhelper-test.apk";
        private const int HelperPort = 38300;
        private const string DataPartition = "/data";
        private const string InternalStoragePath = "/storage/emulated/0/";
        private const int WiFiConnectionChecks = 10;

        private static readonly string[] ImeiProperties = { "ro.ril.oem.imei1", "ro.ril.oem.imei2" };
        private static readonly Regex ExternalStorageName = new Regex("^[0-9A-F]{4}-[0-9A-F]{4}$");
        private static readonly Regex SimRow = new Regex("sim_id=(?<slot>-?\\d+).*?number=(?<number>[^,\\s]*)");

        private readonly ILoggingManager _loggingManager;
        private readonly ISettingManager _settingManager;
        private readonly ILocalDriveManager _localDriveManager;
        private readonly IApkManager _apkManager;
        private readonly IAnalyticsManager _analyticsManager;
        private readonly Dictionary<string, AndroidDevice> _androidDevices = new Dictionary<string, AndroidDevice>();
        private readonly Dictionary<string, int> _helperUsers = new Dictionary<string, int>();
        private DeviceMonitor _deviceMonitor;

        public DeviceManager(ILoggingManager loggingManager, ISettingManager settingManager, ILocalDriveManager localDriveManager, IApkManager apkManager, IAnalyticsManager analyticsManager)
        {
            _loggingManager = loggingManager;
            _settingManager = settingManager;
            _localDriveManager = localDriveManager;
            _apkManager = apkManager;
            _analyticsManager = analyticsManager;
        }

        public event EventHandler<DeviceEventArgs> DeviceConnected;

        public event EventHandler<DeviceEventArgs> DeviceDisconnected;

        public IReadOnlyCollection<DeviceData> Devices
        {
            get
            {
                lock (_androidDevices)
                {
                    return _androidDevices.Values.Select(device => device.DeviceData).ToList().AsReadOnly();
                }
            }
        }

        #region Server and monitoring

        public StartServerResult StartAdbServerIfItNeed()
        {
            try
            {
                return AdbServer.Instance.StartServer(AppPaths.AdbPath, false);
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, nameof(StartAdbServerIfItNeed)));
                return StartServerResult.FailedToStart;
            }
        }

        public async Task<bool> StartDeviceMonitoringAsync(int retryCount = 3)
        {
            if (_deviceMonitor != null)
                return true;

            for (int attempt = 1; attempt <= retryCount; attempt++)
            {
                try
                {
                    if (StartAdbServerIfItNeed() == StartServerResult.FailedToStart)
                        throw new InvalidOperationException("The adb server did not start");

                    _deviceMonitor = new DeviceMonitor();
                    _deviceMonitor.DeviceConnected += HandleDeviceConnected;
                    _deviceMonitor.DeviceDisconnected += HandleDeviceDisconnected;
                    _deviceMonitor.DeviceChanged += HandleDeviceChanged;
                    _deviceMonitor.Start();
                    return true;
                }
                catch (Exception ex)
                {
                    _loggingManager.WriteLocal(new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(attempt), attempt } }, nameof(StartDeviceMonitoringAsync)));
                    StopMonitor();
                    await Task.Delay(AppConfig.LongDelayMilliseconds);
                }
            }

            return false;
        }

        public Task StopDeviceMonitoringAsync()
        {
            StopMonitor();

            List<AndroidDevice> devices;
            lock (_androidDevices)
            {
                devices = _androidDevices.Values.ToList();
                _androidDevices.Clear();
            }
            devices.ForEach(device => device.Dispose());

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            StopDeviceMonitoringAsync().Wait();
        }

        private void StopMonitor()
        {
            if (_deviceMonitor == null)
                return;

            _deviceMonitor.DeviceConnected -= HandleDeviceConnected;
            _deviceMonitor.DeviceDisconnected -= HandleDeviceDisconnected;
            _deviceMonitor.DeviceChanged -= HandleDeviceChanged;
            _deviceMonitor.Dispose();
            _deviceMonitor = null;
        }

        private void HandleDeviceConnected(object sender, DeviceDataEventArgs args)
        {
            try
            {
                var androidDevice = new AndroidDevice(args.Device);
                lock (_androidDevices)
                {
                    _androidDevices[args.Device.Serial] = androidDevice;
                }

                _loggingManager.WriteLogLocalForDevice(args.Device.Serial, "Device connected: " + args.Device.State);
                DeviceConnected?.Invoke(this, new DeviceEventArgs(androidDevice));
                Task.Run(() => StartGettingInformationFor(androidDevice));
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(args.Device.Serial, new ExceptionDetails(ex, null, nameof(HandleDeviceConnected)));
            }
        }

        private void HandleDeviceDisconnected(object sender, DeviceDataEventArgs args)
        {
            AndroidDevice androidDevice;
            lock (_androidDevices)
            {
                if (!_androidDevices.Remove(args.Device.Serial, out androidDevice))
                    return;
            }

            _loggingManager.WriteLogLocalForDevice(args.Device.Serial, "Device disconnected", androidDevice.Name);
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs(androidDevice));
            androidDevice.Dispose();
        }

        private void HandleDeviceChanged(object sender, DeviceDataEventArgs args)
        {
            AndroidDevice androidDevice;
            lock (_androidDevices)
            {
                if (!_androidDevices.TryGetValue(args.Device.Serial, out androidDevice))
                    return;
            }

            bool hadAccess = androidDevice.HaveAccessToDevice;
            androidDevice.ChangeDeviceStateBy(args.Device);

            if (!hadAccess && androidDevice.HaveAccessToDevice)
                Task.Run(() => StartGettingInformationFor(androidDevice));
            else
                androidDevice.InvokeStatusChangedEvent();
        }

        #endregion

        #region Device information

        public void StartGettingInformationFor(AndroidDevice androidDevice)
        {
            androidDevice.StartGettingDeviceInformation();

            try
            {
                if (androidDevice.HaveAccessToDevice)
                {
                    var imeis = GetImeis(androidDevice);
                    androidDevice.Imei = imeis.ElementAtOrDefault(0) ?? string.Empty;
                    androidDevice.Imei2 = imeis.ElementAtOrDefault(1) ?? string.Empty;
                    androidDevice.AndroidVersion = GetAndroidVersion(androidDevice);
                    androidDevice.Manufacture = GetManufacture(androidDevice);
                    androidDevice.Model = GetModel(androidDevice);
                    androidDevice.Architecture = GetArchitecture(androidDevice);
                    androidDevice.SupportedArchitecture = GetSupportedArchitecture(androidDevice);
                    androidDevice.MaxSdkVersion = GetMaxSdkVersion(androidDevice);
                    androidDevice.AndroidId = GetAndroidId(androidDevice);
                    androidDevice.InternalStorage = GetInternalStoragePath(androidDevice);
                    androidDevice.ExternalStorage = GetExternalStoragePath(androidDevice);
                    androidDevice.TotalSpace = GetTotalSpace(androidDevice, DataPartition);
                    androidDevice.FreeSpace = GetFreeSpace(androidDevice, DataPartition);
                    androidDevice.IsWiFiConnection = CheckWiFiConnection(androidDevice);
                    androidDevice.VerifyAppsOverUSBDisableMessage = DisableVerifyAppsOverUSB(androidDevice);
                    androidDevice.IsMIUIOptimizationEnabled = GetProp(androidDevice, "ro.miui.ui.version.name").Length > 0
                        && GetProp(androidDevice, "persist.sys.miui_optimization") != "false";

                    androidDevice.UpdateInstalledPackagesAsync().Wait();
                    androidDevice.SetSimInfoAsync();
                    ConnectToWiFi(androidDevice);
                }
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(androidDevice.Serial, new ExceptionDetails(ex, null, nameof(StartGettingInformationFor)), androidDevice.Name);
            }
            finally
            {
                // after StopGettingDeviceInformation the unknown storages read "None" again, which UpdateSupportedStorages tests
                androidDevice.StopGettingDeviceInformation();
                androidDevice.UpdateSupportedStorages();
                androidDevice.InvokeStatusChangedEvent();
            }
        }

        public HashSet<string> GetImeis(AndroidDevice device)
        {
            return new HashSet<string>(ImeiProperties.Select(property => GetProp(device, property)).Where(imei => !string.IsNullOrEmpty(imei)));
        }

        /// <summary>The number of the first SIM card in a slot, as the phone's SIM table holds it.</summary>
        public string GetActivePhoneNumber(AndroidDevice device)
        {
            return TryShell(device, "content query --uri content://telephony/siminfo").Split('\n')
                .Select(row => SimRow.Match(row))
                .Where(match => match.Success && !match.Groups["slot"].Value.StartsWith("-") && match.Groups["number"].Value != "NULL")
                .Select(match => match.Groups["number"].Value)
                .FirstOrDefault(number => number.Length > 0) ?? string.Empty;
        }

        public string GetAndroidVersion(AndroidDevice device) => GetProp(device, "ro.build.version.release");

        public string GetManufacture(AndroidDevice device) => GetProp(device, "ro.product.manufacturer");

        public string GetModel(AndroidDevice device) => GetProp(device, "ro.product.model");

        public string GetArchitecture(AndroidDevice device) => GetProp(device, "ro.product.cpu.abi");

        public string[] GetSupportedArchitecture(AndroidDevice device)
        {
            string abis = GetProp(device, "ro.product.cpu.abilist");
            if (abis.Length == 0)
                abis = GetArchitecture(device);

            return abis.Length > 0 ? abis.Split(',').Select(abi => abi.Trim()).ToArray() : null;
        }

        public long GetTotalSpace(AndroidDevice device, string storagePath) => GetDiskSpace(device, storagePath).Item1;

        public long GetFreeSpace(AndroidDevice device, string storagePath) => GetDiskSpace(device, storagePath).Item2;

        /// <summary>Turns off the check of apps installed over USB; the answer is read by AndroidDevice.ChangeVerifyAppsOverUSBDisableMessageHaveError.</summary>
        public string DisableVerifyAppsOverUSB(AndroidDevice device)
        {
            string putResult = TryShell(device, "settings put global verifier_verify_adb_installs 0");
            string getResult = TryShell(device, "settings get global verifier_verify_adb_installs");

            return $"Put settings result: {putResult}; Get settings result: {getResult}";
        }

        public string GetInternalStoragePath(AndroidDevice device) => CheckIsFileExists(InternalStoragePath, device) ? InternalStoragePath : string.Empty;

        public string GetExternalStoragePath(AndroidDevice device)
        {
            string name = TryShell(device, "ls /storage").Split('\n').Select(line => line.Trim()).FirstOrDefault(line => ExternalStorageName.IsMatch(line));

            return name == null ? string.Empty : $"/storage/{name}/";
        }

        public int GetMaxSdkVersion(AndroidDevice device) => int.TryParse(GetProp(device, "ro.build.version.sdk"), out int sdk) ? sdk : 0;

        public string GetAndroidId(AndroidDevice device)
        {
            string androidId = TryShell(device, "settings get secure android_id");

            return androidId == "null" ? string.Empty : androidId;
        }

        public bool CheckIsWiFiEnabled(AndroidDevice device) => TryShell(device, "settings get global wifi_on") == "1";

        public bool CheckWiFiConnection(AndroidDevice device) => Regex.IsMatch(TryShell(device, "dumpsys wifi"), "mWifiInfo SSID: \"[^\"]+\"");

        public bool CheckIsFileExists(string filePath, AndroidDevice device)
        {
            string output = TryShell(device, "ls -d " + Quote(filePath));

            return output.Length > 0 && !output.Contains("No such file or directory");
        }

        public bool CheckIsScreenLocked(AndroidDevice device)
        {
            string window = TryShell(device, "dumpsys window");

            return window.Contains("mShowingLockscreen=true") || window.Contains("mDreamingLockscreen=true");
        }

        private Tuple<long, long> GetDiskSpace(AndroidDevice device, string storagePath)
        {
            // toybox df: "Filesystem 1K-blocks Used Available Use% Mounted on", then one line per file system
            string[] columns = TryShell(device, "df " + Quote(storagePath)).Split('\n').Last().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            return columns.Length >= 4 && long.TryParse(columns[1], out long total) && long.TryParse(columns[3], out long free)
                ? Tuple.Create(total * 1024, free * 1024)
                : Tuple.Create(0L, 0L);
        }

        private void ConnectToWiFi(AndroidDevice device)
        {
            WiFiCredentials wiFiSettings = _settingManager.LocalSettings.WiFiSettings;
            if (device.IsWiFiConnection || !_settingManager.GlobalSettings.AllowDevicesToConnectToWiFi
                || !_settingManager.LocalSettings.IsNeedConnectDeviceToInternet || wiFiSettings.IsSsidEmpty())
                return;

            device.Start();
            try
            {
                if (!CheckIsWiFiEnabled(device))
                    TryShell(device, "cmd wifi set-wifi-enabled enabled");

                string security = wiFiSettings.nTYPE == WiFiType.Open ? "open" : wiFiSettings.nTYPE == WiFiType.Wpe ? "wep" : "wpa2";
                string passphrase = wiFiSettings.nTYPE == WiFiType.Open ? string.Empty : " " + Quote(wiFiSettings.nPASS);
                _loggingManager.WriteLogLocalForDevice(device.Serial, TryShell(device, $"cmd wifi connect-network {Quote(wiFiSettings.nSSID)} {security}{passphrase}"), device.Name);

                for (int check = 0; check < WiFiConnectionChecks && !device.IsWiFiConnection; check++)
                {
                    Thread.Sleep(AppConfig.LongDelayMilliseconds);
                    device.IsWiFiConnection = CheckWiFiConnection(device);
                }
                device.IsWiFiConnectionError = !device.IsWiFiConnection;
            }
            finally
            {
                device.End();
            }
        }

        #endregion

        #region Apps

        // The market's apps, the same objects the filters and the market page hold.
        public Task<List<Apk>> GetAvailableApksFromConnectedDevicesAsync()
        {
            return Task.FromResult(_apkManager.GetAllApks().ToList());
        }

        public async Task RunInstalledApksAsync(AndroidDevice device, List<Apk> apks)
        {
            foreach (var apk in apks)
            {
                try
                {
                    string output = await ShellAsync(device.DeviceData, $"monkey -p {apk.PackageName} -c android.intent.category.LAUNCHER 1", CancellationToken.None);
                    _loggingManager.WriteLogLocalForDevice(device.Serial, $"Run {apk.PackageName}: {output}", device.Name);
                }
                catch (Exception ex)
                {
                    _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(apk.PackageName), apk.PackageName } }, nameof(RunInstalledApksAsync)), device.Name);
                }
            }
        }

        /// <summary>Runs the helper's registration test; on failure its screenshot is pulled and sent with the error report.</summary>
        public async Task RunGoogleRegistrationAsync(AndroidDevice device, AccountRegistrationData googleRegistrationData, CancellationToken cancellationToken)
        {
            var receiver = new ScreenshotOutputReceiver(_loggingManager);
            try
            {
                if (!EnsureHelperInstalled(device, HelperPackage, HelperApkFileName) || !EnsureHelperInstalled(device, HelperTestPackage, HelperTestApkFileName))
                    throw new InvalidOperationException("The helper app is not installed on " + device.Name);

                await AdbClient.Instance.ExecuteRemoteCommandAsync(googleRegistrationData.BuildInstrumentCommand(), device.DeviceData, receiver, cancellationToken);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                throw new GoogleRegistrationException(ex);
            }

            if (!receiver.IsTestIncomplete)
                return;

            string screenshotPath = null;
            if (!string.IsNullOrEmpty(receiver.ScreenshotPath))
            {
                screenshotPath = device.PullFileToTempFolder(receiver.ScreenshotPath);
                TryShell(device, "rm -f " + Quote(receiver.ScreenshotPath));
            }

            await _analyticsManager.TrackPAServerErrorAsync("GoogleRegistration", screenshotPath);
            throw new GoogleRegistrationException();
        }

        public async Task RebootAsync(AndroidDevice device, CancellationToken cancellationToken)
        {
            await ShellAsync(device.DeviceData, "reboot", cancellationToken);
        }

        public async Task UpdateGalaryAsyncFor(string remoteFilePath, DeviceData device, CancellationToken cancellationToken)
        {
            await ShellAsync(device, "am broadcast -a android.intent.action.MEDIA_SCANNER_SCAN_FILE -d " + Quote("file://" + remoteFilePath), cancellationToken);
        }

        private bool EnsureHelperInstalled(AndroidDevice device, string packageName, string apkFileName)
        {
            if (TryShell(device, "pm path " + packageName).StartsWith("package:"))
                return true;

            // the helper's APKs are shipped beside adb
            string apkPath = Path.Combine(Path.GetDirectoryName(AppPaths.AdbPath), apkFileName);
            if (!File.Exists(apkPath))
                return false;

            try
            {
                PackageManagerGetter.Get(device.DeviceData, true).InstallPackage(apkPath, true);
                return true;
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(apkPath), apkPath } }, nameof(EnsureHelperInstalled)), device.Name);
                return false;
            }
        }

        #endregion

        #region Helper app

        /// <summary>
        /// Installs and starts the helper app and forwards a port to it. infoReceiver is the
        /// popup of the whole process, the device's own reporter gets the phone's notices
        /// ("PermissionsRequested" while the user confirms on the phone).
        /// </summary>
        public async Task<bool[]> PrepareTransferDataParallelAsync(IProcessReporter infoReceiver, CancellationToken cancellationToken, params Tuple<AndroidDevice, IProcessReporter>[] devices)
        {
            infoReceiver?.StartProcess(devices.Length);

            bool[] results = await Task.WhenAll(devices.Select(device => PrepareHelperAsync(device.Item1, infoReceiver, device.Item2, cancellationToken)));

            infoReceiver?.CompleteProcess(results.All(result => result));
            return results;
        }

        public Task<bool[]> CompleteTransferDataParallelAsync(params Tuple<AndroidDevice, IProcessReporter>[] devices)
        {
            return Task.Run(() => devices.Select(device =>
            {
                bool completed = CompleteHelper(device.Item1);
                device.Item2?.CompleteProcess(completed);
                return completed;
            }).ToArray());
        }

        public async Task<OperationResult<SimCardInfo[]>> GetSimCardInfoAsync(AndroidDevice device, IProcessReporter infoReceiver)
        {
            try
            {
                if (!await PrepareHelperAsync(device, null, infoReceiver, CancellationToken.None))
                    return new OperationResult<SimCardInfo[]>("The helper app is not ready on " + device.Name);

                var result = await RequestHelperAsync(device, "getSimCards", null, CancellationToken.None);

                return result.IsMessageEmpty ? Result(JsonConvert.DeserializeObject<SimCardInfo[]>(result.Data)) : new OperationResult<SimCardInfo[]>(result.Message);
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, null, nameof(GetSimCardInfoAsync)), device.Name);
                return new OperationResult<SimCardInfo[]>(ex.Message);
            }
            finally
            {
                CompleteHelper(device);
            }
        }

        public Task<OperationResult<string>> GetContactsAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => RequestDataAsync(device, "getContacts", null, cancellationToken, infoReceiver);

        public Task<OperationResult<string>> SetContactsAsync(AndroidDevice device, string allContacts, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => RequestDataAsync(device, "setContacts", allContacts, cancellationToken, infoReceiver);

        public Task<OperationResult<string>> GetCallHistoryAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => RequestDataAsync(device, "getCallLog", null, cancellationToken, infoReceiver);

        public Task<OperationResult<string>> SetCallHistoryAsync(AndroidDevice device, string callHistory, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => RequestDataAsync(device, "setCallLog", callHistory, cancellationToken, infoReceiver);

        public Task<OperationResult<string>> GetSMSAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => RequestDataAsync(device, "getSms", null, cancellationToken, infoReceiver);

        public Task<OperationResult<string>> SetSMSAsync(AndroidDevice device, string sms, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => RequestDataAsync(device, "setSms", sms, cancellationToken, infoReceiver);

        public Task<OperationResult<ParsedDeviceFile[]>> GetPhotoFilesAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => GetFilesAsync(device, "getPhotos", cancellationToken, infoReceiver);

        public Task<OperationResult<ParsedDeviceFile[]>> GetVideoFilesAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => GetFilesAsync(device, "getVideos", cancellationToken, infoReceiver);

        public Task<OperationResult<ParsedDeviceFile[]>> GetAudioFilesAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
            => GetFilesAsync(device, "getAudio", cancellationToken, infoReceiver);

        public async Task<List<InstalledApkPAHelperModel>> GetDeviceInstalledApplicationsAsync(AndroidDevice device, CancellationToken cancellationToken)
        {
            var result = await RequestHelperAsync(device, "getApps", null, cancellationToken);
            if (!result.IsMessageEmpty)
                return null;

            var applications = InstalledApkPAHelperModel.GetFromJson(result.Data);
            applications.ForEach(application => application.ConfigureBy(device.GetInstalledPackageBy(application.PackageName)));

            return applications;
        }

        private async Task<bool> PrepareHelperAsync(AndroidDevice device, IProcessReporter infoReceiver, IProcessReporter deviceReceiver, CancellationToken cancellationToken)
        {
            try
            {
                lock (_helperUsers)
                {
                    _helperUsers[device.Serial] = (_helperUsers.TryGetValue(device.Serial, out int users) ? users : 0) + 1;

                    if (!device.HaveAccessToDevice || !EnsureHelperInstalled(device, HelperPackage, HelperApkFileName))
                        return false;

                    if (!device.DeviceIsForwarded)
                    {
                        string started = TryShell(device, "am start -n " + HelperActivity);
                        if (started.Length == 0 || started.Contains("Error"))
                            return false;

                        device.DeviceForwardedPort = AdbClient.Instance.CreateForward(device.DeviceData, 0, HelperPort);
                    }
                }

                bool permissionsRequested = false;
                var result = await RequestHelperAsync(device, "ping", null, cancellationToken, null, notification =>
                {
                    if (notification == "PermissionsRequested" && !permissionsRequested)
                    {
                        permissionsRequested = true;
                        infoReceiver?.SendNotification("CurrentPhone:" + device.Name);
                        infoReceiver?.SendNotification(notification);
                    }
                    deviceReceiver?.SendNotification(notification);
                });

                if (permissionsRequested)
                    infoReceiver?.CompleteProcess(result.IsMessageEmpty);

                return result.IsMessageEmpty;
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, null, nameof(PrepareHelperAsync)), device.Name);
                return false;
            }
        }

        /// <summary>Ends one use of the helper app; the last one removes the forward and stops the app.</summary>
        private bool CompleteHelper(AndroidDevice device)
        {
            try
            {
                lock (_helperUsers)
                {
                    int users = (_helperUsers.TryGetValue(device.Serial, out int count) ? count : 0) - 1;
                    if (users > 0)
                    {
                        _helperUsers[device.Serial] = users;
                        return true;
                    }

                    _helperUsers.Remove(device.Serial);
                    if (device.DeviceIsForwarded)
                    {
                        AdbClient.Instance.RemoveForward(device.DeviceData, device.DeviceForwardedPort);
                        device.DeviceForwardedPort = 0;
                    }
                    TryShell(device, "am force-stop " + HelperPackage);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, null, nameof(CompleteHelper)), device.Name);
                return false;
            }
        }

        private async Task<OperationResult<string>> RequestDataAsync(AndroidDevice device, string command, string data, CancellationToken cancellationToken, IProcessReporter infoReceiver)
        {
            infoReceiver?.StartProcess(0);
            OperationResult<string> result;
            try
            {
                result = await RequestHelperAsync(device, command, data, cancellationToken, progress => infoReceiver?.SetStatus(progress), notification => infoReceiver?.SendNotification(notification));
            }
            catch (OperationCanceledException)
            {
                infoReceiver?.CompleteProcess(false);
                throw;
            }

            if (!result.IsMessageEmpty)
                infoReceiver?.SendNotification(result.Message);

            infoReceiver?.CompleteProcess(result.IsMessageEmpty);
            return result;
        }

        private async Task<OperationResult<ParsedDeviceFile[]>> GetFilesAsync(AndroidDevice device, string command, CancellationToken cancellationToken, IProcessReporter infoReceiver)
        {
            var result = await RequestHelperAsync(device, command, null, cancellationToken);
            ParsedDeviceFile[] files = result.IsMessageEmpty ? ParsedDeviceFile.ParseFromJson(result.Data) : null;
            if (files != null)
                return Result(files);

            infoReceiver?.CompleteProcess(false);
            return new OperationResult<ParsedDeviceFile[]>(result.IsMessageEmpty ? "The file list of " + device.Name + " does not parse" : result.Message);
        }

        /// <summary>
        /// One request to the helper app: a JSON line {command, data}; the app answers with lines
        /// {progress: "done:all"}, {notification}, and at last {result} or {error}.
        /// </summary>
        private async Task<OperationResult<string>> RequestHelperAsync(AndroidDevice device, string command, string data, CancellationToken cancellationToken, Action<string> onProgress = null, Action<string> onNotification = null)
        {
            if (!device.DeviceIsForwarded)
                return new OperationResult<string>("The helper app is not prepared on " + device.Name);

            device.StartWorkWithPaHelper();
            try
            {
                using (var client = new TcpClient())
                {
                    await client.ConnectAsync(IPAddress.Loopback, device.DeviceForwardedPort, cancellationToken);
                    using (var stream = client.GetStream())
                    using (var reader = new StreamReader(stream))
                    using (var writer = new StreamWriter(stream) { AutoFlush = true })
                    {
                        await writer.WriteLineAsync(JsonConvert.SerializeObject(new { command, data }));

                        string line;
                        while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                        {
                            JObject answer = JObject.Parse(line);
                            if (answer["progress"] != null)
                                onProgress?.Invoke((string)answer["progress"]);
                            else if (answer["notification"] != null)
                                onNotification?.Invoke((string)answer["notification"]);
                            else if (answer["result"] != null)
                                return Result((string)answer["result"]);
                            else
                                return new OperationResult<string>((string)answer["error"] ?? line);
                        }
                    }
                }

                return new OperationResult<string>("The helper app on " + device.Name + " closed the connection");
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(command), command } }, nameof(RequestHelperAsync)), device.Name);
                return new OperationResult<string>(ex.Message);
            }
            finally
            {
                device.EndWorkWithPaHelper();
            }
        }

        #endregion

        #region Phone to phone

        public bool TransferApplications(AndroidDevice fromDevice, AndroidDevice toDevice, List<InstalledApkPAHelperModel> fromDeviceApplications, CancellationToken cancellationToken, IProcessReporter infoReceiver = null)
        {
            long totalSize = fromDeviceApplications.Sum(application => application.FullSize);
            long processedSize = 0, transferredSize = 0;
            int transferredCount = 0;
            var packageManager = PackageManagerGetter.Get(toDevice.DeviceData, true);

            infoReceiver?.StartProcess(totalSize);
            infoReceiver?.SendNotification($"Counts:(0 : {fromDeviceApplications.Count})");

            foreach (var application in fromDeviceApplications)
            {
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    List<RemotePackageInfo> remotePackages = application.GetRemotesPackagesInfo();
                    var sourceFiles = new[] { application.MainFile }.Concat(application.SplitFiles ?? new DeviceFileInfo[0]).ToList();
                    for (int i = 0; i < sourceFiles.Count; i++)
                    {
                        CopyBetweenDevices(fromDevice, sourceFiles[i].filePath, toDevice, remotePackages[i].RemotePackagePath, cancellationToken);
                    }

                    InstallationOutcome outcome = remotePackages.Count == 1
                        ? toDevice.InstallRemotePackage(remotePackages[0].RemotePackagePath, application.PackageName)
                        : toDevice.InstallRemoteSplitPackage(remotePackages, application.PackageName);
                    remotePackages.ForEach(remotePackage => packageManager.RemoveRemotePackage(remotePackage.RemotePackagePath));

                    if (outcome.IsSuccessful)
                    {
                        transferredSize += application.FullSize;
                        transferredCount++;
                    }
                    else
                    {
                        infoReceiver?.SendNotification($"{application.Name} ({application.PackageName}): {outcome.InstallationResult.GetLocalizedMessage()}.");
                    }
                }
                catch (OperationCanceledException)
                {
                    infoReceiver?.CompleteProcess(false);
                    throw;
                }
                catch (Exception ex)
                {
                    _loggingManager.WriteLocalForDevice(toDevice.Serial, new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(application.PackageName), application.PackageName } }, nameof(TransferApplications)), toDevice.Name);
                    infoReceiver?.SendNotification($"{application.Name} ({application.PackageName}): {ex.Message}");
                }
                finally
                {
                    processedSize += application.FullSize;
                    infoReceiver?.SendNotification($"Counts:({transferredCount} : {fromDeviceApplications.Count})");
                    infoReceiver?.SetStatus(processedSize, totalSize, transferredSize);
                }
            }

            infoReceiver?.CompleteProcess(transferredCount == fromDeviceApplications.Count);
            return transferredCount == fromDeviceApplications.Count;
        }

        public bool TransferPhoto(AndroidDevice fromDevice, AndroidDevice toDevice, Tuple<StorageType, StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver = null)
            => TransferFiles(fromDevice, toDevice, "getPhotos", fromToStorages, cancellationToken, infoReceiver);

        public bool TransferVideo(AndroidDevice fromDevice, AndroidDevice toDevice, Tuple<StorageType, StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver = null)
            => TransferFiles(fromDevice, toDevice, "getVideos", fromToStorages, cancellationToken, infoReceiver);

        public bool TransferMusic(AndroidDevice fromDevice, AndroidDevice toDevice, Tuple<StorageType, StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver = null)
            => TransferFiles(fromDevice, toDevice, "getAudio", fromToStorages, cancellationToken, infoReceiver);

        /// <summary>Copies the media files the helper app lists on one phone to the same folders of the storage paired with theirs on the other.</summary>
        private bool TransferFiles(AndroidDevice fromDevice, AndroidDevice toDevice, string command, Tuple<StorageType, StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver)
        {
            var listed = GetFilesAsync(fromDevice, command, cancellationToken, infoReceiver).GetAwaiter().GetResult();
            if (!listed.IsMessageEmpty)
                return false;

            var files = listed.Data
                .SelectMany(file => fromToStorages.Where(storages => storages.Item1 == file.StorageType && toDevice.SupportsStorage(storages.Item2)).Select(storages => Tuple.Create(file, storages.Item2)))
                .ToList();
            long totalSize = files.Sum(file => file.Item1.FileSize);
            long processedSize = 0, transferredSize = 0;
            int transferredCount = 0;

            infoReceiver?.StartProcess(totalSize);
            infoReceiver?.SendNotification($"Counts:(0 : {files.Count})");

            foreach (var (file, toStorage) in files)
            {
                string targetPath = toDevice.GetStoragePathBy(toStorage) + file.SubPath + file.FileName;
                try
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    infoReceiver?.SendNotification("CurrentFileSize:" + file.FileSize);

                    var progress = infoReceiver == null ? null : new Progress<int>(percent => infoReceiver.Report(percent / 100d));
                    CopyBetweenDevices(fromDevice, file.FullFilePath, toDevice, targetPath, cancellationToken, progress);
                    UpdateGalaryAsyncFor(targetPath, toDevice.DeviceData, cancellationToken).Wait();

                    transferredSize += file.FileSize;
                    transferredCount++;
                }
                catch (OperationCanceledException)
                {
                    infoReceiver?.CompleteProcess(false);
                    throw;
                }
                catch (Exception ex)
                {
                    _loggingManager.WriteLocalForDevice(toDevice.Serial, new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(targetPath), targetPath } }, nameof(TransferFiles)), toDevice.Name);
                    infoReceiver?.SendNotification(file.FileName + ": " + ex.Message);
                }
                finally
                {
                    processedSize += file.FileSize;
                    infoReceiver?.SendNotification($"Counts:({transferredCount} : {files.Count})");
                    infoReceiver?.SetStatus(processedSize, totalSize, transferredSize);
                }
            }

            infoReceiver?.CompleteProcess(transferredCount == files.Count);
            return transferredCount == files.Count;
        }

        private void CopyBetweenDevices(AndroidDevice fromDevice, string fromPath, AndroidDevice toDevice, string toPath, CancellationToken cancellationToken, IProgress<int> progress = null)
        {
            string tempFilePath = Path.Combine(_localDriveManager.GetWorkTempFolder(TempFolderType.RootTemp), Guid.NewGuid().ToString("N"));
            try
            {
                using (var file = File.Create(tempFilePath))
                using (var syncService = SyncGetter.GetSyncService(fromDevice.DeviceData))
                {
                    syncService.Pull(fromPath, file, null, cancellationToken);
                }

                using (var file = File.OpenRead(tempFilePath))
                using (var syncService = SyncGetter.GetSyncService(toDevice.DeviceData))
                {
                    syncService.Push(file, toPath, 644, DateTime.Now, progress, cancellationToken);
                }
            }
            finally
            {
                File.Delete(tempFilePath);
            }
        }

        #endregion

        #region Shell

        private static OperationResult<T> Result<T>(T data) => new OperationResult<T>(data);

        private static string Quote(string argument) => "'" + argument.Replace("'", "'\\''") + "'";

        private string GetProp(AndroidDevice device, string property) => TryShell(device, "getprop " + property);

        private static async Task<string> ShellAsync(DeviceData device, string command, CancellationToken cancellationToken)
        {
            var receiver = new ConsoleOutputReceiver();
            await AdbClient.Instance.ExecuteRemoteCommandAsync(command, device, receiver, cancellationToken);

            return receiver.ToString().Trim();
        }

        /// <summary>The command's output, or an empty one (logged) when the phone cannot run it.</summary>
        private string TryShell(AndroidDevice device, string command)
        {
            try
            {
                return ShellAsync(device.DeviceData, command, CancellationToken.None).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(device.Serial, new ExceptionDetails(ex, new Dictionary<string, object> { { nameof(command), command } }, nameof(TryShell)), device.Name);
                return string.Empty;
            }
        }

        #endregion
    }
}
