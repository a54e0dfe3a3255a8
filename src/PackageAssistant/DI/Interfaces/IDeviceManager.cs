/*
 * Declares control of Android devices through SharpAdbClient. It covers starting the ADB server,
 * watching connects and disconnects, and reading device properties and storage. It also covers
 * reading and writing contacts, calls, SMS and media, copying apps and media between two devices,
 * and running apps or rebooting. Bulk reads return OperationResult wrappers, while
 * device-to-device transfers return a bool. The interface extends IDisposable, so an owner can
 * release it with a using block.
 */
using App;
using ICSharpCode.SharpZipLib.Zip;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.ViewModels.Pages;
using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace PackageAssistant.DI.Interfaces
{
    public interface IDeviceManager : IDisposable
    {
        StartServerResult StartAdbServerIfItNeed();
        IReadOnlyCollection<DeviceData> Devices { get; }
        event EventHandler<DeviceEventArgs> DeviceConnected;
        event EventHandler<DeviceEventArgs> DeviceDisconnected;
        /// <summary>
        /// retryCount defaults to 3; StopDeviceMonitoringAsync is the matching call that ends
        /// monitoring.
        /// </summary>
        Task<bool> StartDeviceMonitoringAsync(int retryCount = 3);
        Task StopDeviceMonitoringAsync();
        void StartGettingInformationFor(AndroidDevice androidDevice);
        HashSet<string> GetImeis(AndroidDevice device);
        string GetActivePhoneNumber(AndroidDevice device);
        string GetAndroidVersion(AndroidDevice device);
        string GetManufacture(AndroidDevice device);
        string GetModel(AndroidDevice device);
        string GetArchitecture(AndroidDevice device);
        string[] GetSupportedArchitecture(AndroidDevice device);
        /// <summary>
        /// Space queries take a storage path, such as one from GetInternalStoragePath or
        /// GetExternalStoragePath, and return a long.
        /// </summary>
        long GetTotalSpace(AndroidDevice device, string storagePath);
        string DisableVerifyAppsOverUSB(AndroidDevice device);
        long GetFreeSpace(AndroidDevice device, string storagePath);
        string GetInternalStoragePath(AndroidDevice device);
        string GetExternalStoragePath(AndroidDevice device);
        int GetMaxSdkVersion(AndroidDevice device);
        string GetAndroidId(AndroidDevice device);
        bool CheckIsWiFiEnabled(AndroidDevice device);
        bool CheckWiFiConnection(AndroidDevice device);
        bool CheckIsFileExists(string filePath, AndroidDevice device);
        bool CheckIsScreenLocked(AndroidDevice device);
        /// <summary>
        /// Takes SharpAdbClient DeviceData rather than AndroidDevice, unlike the other per-device
        /// members.
        /// </summary>
        Task UpdateGalaryAsyncFor(string remoteFilePath, DeviceData device, CancellationToken cancellationToken);
        Task<OperationResult<SimCardInfo[]>> GetSimCardInfoAsync(AndroidDevice device, IProcessReporter infoReceiver);
        /// <summary>
        /// params accepts any number of device and reporter pairs, each with its own
        /// IProcessReporter, beside a shared infoReceiver for the whole run.
        /// CompleteTransferDataParallelAsync takes the same pair form.
        /// </summary>
        Task<bool[]> PrepareTransferDataParallelAsync(IProcessReporter infoReceiver, CancellationToken cancellationToken, params Tuple<AndroidDevice, IProcessReporter>[] devices);
        /// <summary>
        /// The Get and Set pairs for contacts, call history and SMS carry the data as a single
        /// string, so the string from a Get matches the parameter type of the corresponding Set on
        /// another device.
        /// </summary>
        Task<OperationResult<string>> GetContactsAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<string>> SetContactsAsync(AndroidDevice device, string allContacts, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<string>> GetCallHistoryAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<string>> SetCallHistoryAsync(AndroidDevice device, string callHistory, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<string>> GetSMSAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<string>> SetSMSAsync(AndroidDevice device, string sms, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<ParsedDeviceFile[]>> GetPhotoFilesAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<ParsedDeviceFile[]>> GetVideoFilesAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<OperationResult<ParsedDeviceFile[]>> GetAudioFilesAsync(AndroidDevice device, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        Task<List<InstalledApkPAHelperModel>> GetDeviceInstalledApplicationsAsync(AndroidDevice device, CancellationToken cancellationToken);
        Task<List<Apk>> GetAvailableApksFromConnectedDevicesAsync();
        /// <summary>
        /// Returns a plain bool rather than a Task, so the calling thread waits until the transfer
        /// returns.
        /// </summary>
        bool TransferApplications(AndroidDevice fromDevice, AndroidDevice toDevice, List<InstalledApkPAHelperModel> fromDeviceApplications, CancellationToken cancellationToken, IProcessReporter infoReceiver = null);
        /// <summary>
        /// Each tuple maps a source StorageType to a target StorageType. Media transfers report
        /// through DataItemProgress instead of IProcessReporter.
        /// </summary>
        bool TransferPhoto(AndroidDevice fromDevice, AndroidDevice toDevice, Tuple<Data.Enums.StorageType, Data.Enums.StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver = null);
        bool TransferVideo(AndroidDevice fromDevice, AndroidDevice toDevice, Tuple<Data.Enums.StorageType, Data.Enums.StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver = null);
        bool TransferMusic(AndroidDevice fromDevice, AndroidDevice toDevice, Tuple<Data.Enums.StorageType, Data.Enums.StorageType>[] fromToStorages, CancellationToken cancellationToken, DataItemProgress infoReceiver = null);
        Task<bool[]> CompleteTransferDataParallelAsync(params Tuple<AndroidDevice, IProcessReporter>[] devices);
        Task RunInstalledApksAsync(AndroidDevice device, List<Apk> apks);
        Task RunGoogleRegistrationAsync(AndroidDevice device, AccountRegistrationData googleRegistrationData, CancellationToken cancellationToken);
        /// <summary>
        /// This RebootAsync takes the device, unlike IRebootable.RebootAsync, which takes only a
        /// token.
        /// </summary>
        Task RebootAsync(AndroidDevice device, CancellationToken cancellationToken);
    }
}
