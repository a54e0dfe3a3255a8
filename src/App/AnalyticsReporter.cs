/*
 * Builds analytics, transfer, event, install-log and error records from device, package, user and
 * settings data, and sends them through the cloud storage manager. Each sender checks connectivity
 * first and logs any failure locally. Failed analytics, transfer and event records are parked in
 * local caches when caching is on. TrySendCachedAnalyticsAsync later reloads those three caches,
 * resends each entry with caching off, and saves back whatever is still unsent. Error reports and
 * install logs are not cached here, so a failure or offline state loses them. The synchronous
 * methods block on the async cloud calls with Wait or Result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PackageAssistant.Api.Models;
using PackageAssistant.ViewModels.Pages;
using PackageAssistant.ViewModels.Controls;
using PackageAssistant.DI.Interfaces;
using Newtonsoft.Json;

namespace App
{
    /// <summary>
    /// Besides the four collaborators passed to the constructor, the class keeps no fields, so
    /// records waiting to be resent are held only by the local drive manager.
    /// </summary>
    public class AnalyticsReporter : IAnalyticsManager
    {
        readonly ILocalDriveManager _localDriveManager;
        readonly ILoggingManager _loggingManager;
        readonly ICloudStorageManager _cloudStorageManager;
        readonly ISettingManager _settingManager;
 
        public AnalyticsReporter(ILocalDriveManager localDriveManager, ILoggingManager loggingManager, ICloudStorageManager cloudStorageManager, ISettingManager settingManager)
        {
            _localDriveManager = localDriveManager;
            _loggingManager = loggingManager;
            _cloudStorageManager = cloudStorageManager;
            _settingManager = settingManager;
        }

        /// <summary>
        /// Only writes a local log line with the package name and the view model's process info;
        /// nothing is sent or cached.
        /// </summary>
        public void SetRequested(InstallApksViewModel installApksViewModel, Apk apk)
        {
            _loggingManager.WriteLogLocal($"Installation requested: {apk.PackageName} ({installApksViewModel.ProcessInfoString})");
        }

        /// <summary>
        /// Returns true only when every step of the try block completes. A failing awaited task
        /// surfaces from Wait as an AggregateException, which the general catch still handles. With
        /// useCache false, as in the retry loop, a failure is only logged, so the item is not added
        /// to the cache a second time.
        /// </summary>
        bool SendAnalyticsItem(AnalyticsItemApiModel item, bool useCache = true)
        {
            try
            {
                _cloudStorageManager.CheckOnline();
                // Being reported offline ends in the catch block like any other failure, so an
                // offline record follows the same log-and-cache path as a failed upload.
                _cloudStorageManager.ThrowIfOffline();
                _cloudStorageManager.SendAnalyticsItemAsync(item).Wait();
                return true;
            }
            catch (Exception ex)
            {
                // The failure is logged against the device serial, and the device label is the
                // manufacturer and model joined by a space.
                _loggingManager.WriteLocalForDevice(item.phoneSerial, new ExceptionDetails(ex, null, "SendAnalyticsItem"), item.phone + " " + item.phoneModel);
                if (useCache) _localDriveManager.AddToAnalyticsItemsCache(item);
                return false;
            }
        }
        /// <summary>
        /// The apk file may be null, which leaves apkId null. bundleId is set only when the apk's
        /// current filter is a GlobalApkFilter and is null otherwise. Client phone numbers are
        /// copied only when SaveClientPhoneNumbers is on. Any throw while building the record
        /// escapes to the caller after the finally block runs.
        /// </summary>
        public bool SendAnalyticsItem(AndroidDevice device, Apk apk, ApkFileInfo apkFile, string duration, string mEvent, string installStatus)
        {
            try
            {
                var includeClientPhone = _settingManager.GlobalSettings.InstallAppsForOperators;
                var analyticsItem = new AnalyticsItemApiModel
                {
                    dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                    companyId = _settingManager.GlobalSettings.CompanyId.ToLongOrZero(),
                    salesPointId = _settingManager.LocalSettings.CurrentUser.SalesPointId.ToNullableLong(),
                    userId = _settingManager.LocalSettings.CurrentUser.ServerId.ToLongOrZero(),

                    phone = device.Manufacture,
                    phoneModel = device.Model,
                    phoneSerial = device.Serial,
                    phoneImei = device.Imei,
                    phoneImei2 = device.Imei2,
                    abi = string.Join(",", device.SupportedArchitecture),
                    androidVersion = device.AndroidVersion,
                    androidId = device.AndroidId,

                    apkId = apkFile?.ServerId?.ToNullableLong(),
                    mobileAppId = apk.ServerId.ToLongOrZero(),
                    packageName = apk.PackageName,
                    appLabel = apk.Name,
                    bundleId = (apk.CurrentApkFilter as GlobalApkFilter)?.GetServerId()?.ToLongOrZero(),
                    installStatus = installStatus,
                    duration = duration,
                    analyticsEvent = mEvent,
                    apkWasRunned = apk.WasRunned,

                    computerName = Environment.MachineName,
                    programVersion = _settingManager.CurrentVersion.ToString(),
                    phoneIsOnline = device.IsWiFiConnection,
                    phoneNumbers = _settingManager.GlobalSettings.SaveClientPhoneNumbers ? device.PhoneNumbers : null
                };

                // Calls the cache-enabled private overload, so a failed send is stored for a later
                // TrySendCachedAnalyticsAsync run and this method returns false.
                return SendAnalyticsItem(analyticsItem);
            }
            finally
            {
                // Runs after success, failure or an exception while building the record, so the
                // WasRunned flag is reported at most once and the next record for this apk starts
                // from false.
                apk.WasRunned = false;
            }
        }

        /// <summary>
        /// Same flow as SendAnalyticsItem, but uploads through the transfer endpoint and parks
        /// failures in the separate transfer cache.
        /// </summary>
        bool SendTransferAnalyticsItem(TransferAnalyticsItemApiModel item, bool useCache = true)
        {
            try
            {
                _cloudStorageManager.CheckOnline();
                _cloudStorageManager.ThrowIfOffline();
                _cloudStorageManager.SendTransferAnalyticsItemAsync(item).Wait();
                return true;
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocalForDevice(item.phoneSerial, new ExceptionDetails(ex, null, "SendTransferAnalyticsItem"), item.phone + " " + item.phoneModel);
                if (useCache) _localDriveManager.AddToTransferAnalyticsItemsCache(item);
                return false;
            }
        }
        /// <summary>
        /// The transfer record takes the same settings and device fields as an analytics record,
        /// except that it has no second IMEI and no client phone numbers. The joined architecture
        /// list goes into CpuAbi instead of abi. It is always sent with caching on.
        /// </summary>
        public bool SendAnalyticsTransferItem(AndroidDevice device, string duration, string mEvent, string transferStatus)
        {
            var item = new TransferAnalyticsItemApiModel
            {
                dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                companyId = _settingManager.GlobalSettings.CompanyId.ToLongOrZero(),
                salesPointId = _settingManager.LocalSettings.CurrentUser.SalesPointId.ToNullableLong(),
                userId = _settingManager.LocalSettings.CurrentUser.ServerId.ToLongOrZero(),

                phone = device.Manufacture,
                phoneModel = device.Model,
                phoneSerial = device.Serial,
                phoneImei = device.Imei,
                CpuAbi = string.Join(",", device.SupportedArchitecture),
                androidVersion = device.AndroidVersion,
                androidId = device.AndroidId,

                transferStatus = transferStatus,
                duration = duration,
                analyticsEvent = mEvent,

                computerName = Environment.MachineName,
                programVersion = _settingManager.CurrentVersion.ToString(),
                phoneIsOnline = device.IsWiFiConnection
            };

            return SendTransferAnalyticsItem(item);
        }
        /// <summary>
        /// Runs the same online check as the other senders, but the record itself goes to
        /// InstallLogExporter. A failure is logged and false is returned; nothing is cached.
        /// </summary>
        private bool SendInstallOutput(GoogleOperatorAppInstallLogApiModel item)
        {
            try
            {
                _cloudStorageManager.CheckOnline();
                _cloudStorageManager.ThrowIfOffline();
                InstallLogExporter.ExportInstallLog(item);
                return true;
            }
            catch (Exception ex)
            {
                // The install-log record has no serial, so the phone model serves as the device
                // key, and no device label is passed.
                _loggingManager.WriteLocalForDevice(item.phoneModel, new ExceptionDetails(ex, null, "SendGoogleOperatorAppInstallLogItem"), null);
                return false;
            }
        }
        /// <summary>
        /// The phone number is taken from the first SIM card whose operator name equals the apk's
        /// SimOperator, and it is null when none match. For example, with cards for operators A and
        /// B and an apk for B, B's number is used.
        /// </summary>
        public bool SendGoogleOperatorAppInstallInfoItem(AndroidDevice device, Apk apk)
        {
            var item = new GoogleOperatorAppInstallLogApiModel
            {
                dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                salesPoint = _settingManager.LocalSettings.CurrentUser.SalesPointName,

                phoneModel = device.Model,
                phoneNumber = device.SimCards.Where(x => x.OperatorName == apk.SimOperator).Select(x => x.Number).ToArray().FirstOrDefault(),
                mobOperator = apk.SimOperator,
                packageName = apk.PackageName
            };

            return SendInstallOutput(item);
        }

        /// <summary>
        /// Uses the async online check blocked with Wait. Failures are logged without any device
        /// key and go to the events cache when useCache is true.
        /// </summary>
        bool SendEventItem(EventItemApiModel item, bool useCache = true)
        {
            try
            {
                _cloudStorageManager.CheckOnlineAsync().Wait();
                _cloudStorageManager.ThrowIfOffline();
                _cloudStorageManager.SendEventsItemAsync(item).Wait();
                return true;
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "SendEventItem"));
                if (useCache) _localDriveManager.AddToEventsCache(item);
                return false;
            }
        }
        /// <summary>
        /// Same steps as the synchronous overload, but awaited, so a failing task surfaces its own
        /// exception rather than an AggregateException. Failures are cached the same way.
        /// </summary>
        async Task<bool> SendEventItemAsync(EventItemApiModel item, bool useCache = true)
        {
            try
            {
                await _cloudStorageManager.CheckOnlineAsync();
                _cloudStorageManager.ThrowIfOffline();
                await _cloudStorageManager.SendEventsItemAsync(item);
                return true;
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "SendEventItemAsync"));
                if (useCache) _localDriveManager.AddToEventsCache(item);
                return false;
            }
        }
        /// <summary>
        /// An event record carries only time, program version, company, user, type and description.
        /// This overload always passes useCache true, so failures are queued for retry.
        /// </summary>
        public bool SendEventItem(AnalyticsEventTypeApiModel analyticsEventType, string description = null)
        {
            var item = new EventItemApiModel
            {
                dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                programVersion = _settingManager.CurrentVersion.ToString(),

                companyId = _settingManager.GlobalSettings.CompanyId.ToLongOrZero(),
                userId = _settingManager.LocalSettings.CurrentUser.ServerId.ToLongOrZero(),

                eventType = analyticsEventType,
                eventDescription = description
            };

            return SendEventItem(item, true);
        }
        /// <summary>
        /// Builds the same record as the synchronous overload and sends it with caching on through
        /// the awaited path.
        /// </summary>
        public async Task<bool> SendEventItemAsync(AnalyticsEventTypeApiModel analyticsEventType, string description = null)
        {
            var item = new EventItemApiModel
            {
                dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                programVersion = _settingManager.CurrentVersion.ToString(),

                companyId = _settingManager.GlobalSettings.CompanyId.ToLongOrZero(),
                userId = _settingManager.LocalSettings.CurrentUser.ServerId.ToLongOrZero(),

                eventType = analyticsEventType,
                eventDescription = description
            };

            return await SendEventItemAsync(item);
        }

        /// <summary>
        /// When the service reports offline, this returns false without sending, logging or caching
        /// anything. The connectivity check runs outside the try block, so an exception from it
        /// reaches the caller.
        /// </summary>
        bool TrackPAServerError(ErrorItemApiModel item, string screenshotPath = null)
        {
            _cloudStorageManager.CheckOnlineAsync().Wait();
            if (_cloudStorageManager.IsOnline)
            {
                try
                {
                    var recordId = _cloudStorageManager.SendErrorItemAsync(item).Result;
                    if (!string.IsNullOrEmpty(screenshotPath))
                    {
                        // The screenshot is attached to the record id returned by the error
                        // upload, so it can only be sent after that upload succeeds. If the
                        // screenshot upload fails, the method returns false even though the error
                        // record was already stored.
                        _cloudStorageManager.SendErrorScereenshot(recordId, screenshotPath);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "TrackPAServerError"));
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The awaited twin of TrackPAServerError: same offline short-circuit, the same
        /// record-then-screenshot order, and the same behaviour on failure.
        /// </summary>
        public async Task<bool> TrackPAServerErrorCoreAsync(ErrorItemApiModel item, string screenshotPath = null)
        {
            await _cloudStorageManager.CheckOnlineAsync();
            if (_cloudStorageManager.IsOnline)
            {
                try
                {
                    var recordId = await _cloudStorageManager.SendErrorItemAsync(item);
                    if (!string.IsNullOrEmpty(screenshotPath))
                    {
                        await _cloudStorageManager.SendErrorScereenshotAsync(recordId, screenshotPath);
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "TrackPAServerErrorAsync"));
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Takes the stack trace before the screenshot path, while TrackPAServerErrorAsync takes
        /// them in the opposite order. Positional arguments therefore cannot be moved between the
        /// two overloads unchanged.
        /// </summary>
        public bool TrackPAServerError(string errorType, string errorStackTrace = null, string screenshotPath = null)
        {
            var item = new ErrorItemApiModel
            {
                dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                programVersion = _settingManager.CurrentVersion.ToString(),
                company = _settingManager.LocalSettings.CurrentUser.CompanyName,
                userEmail = _settingManager.LocalSettings.CurrentUser.Email,
                errorType = errorType,
                errorStackTrace = errorStackTrace
            };

            return TrackPAServerError(item, screenshotPath);
        }
        public async Task<bool> TrackPAServerErrorAsync(string errorType, string screenshotPath = null, string errorStackTrace = null)
        {
            var item = new ErrorItemApiModel
            {
                dateTime = DateTime.Now.ToString("dd.MM.yyyy HH:mm zzz"),
                programVersion = _settingManager.CurrentVersion.ToString(),
                company = _settingManager.LocalSettings.CurrentUser.CompanyName,
                userEmail = _settingManager.LocalSettings.CurrentUser.Email,
                errorType = errorType,
                errorStackTrace = errorStackTrace
            };

            return await TrackPAServerErrorCoreAsync(item, screenshotPath);
        }

        public async Task TrySendCachedAnalyticsAsync()
        {
            // After this await, the rest of the method runs without the caller's synchronization
            // context. The blocking sends below then run on a pool thread instead of the calling
            // context.
            await Task.Delay(1).ConfigureAwait(false);
            try
            {
                var analyticItemsCache = _localDriveManager.LoadAnalyticItemsCache();
                var transferAnalyticItemsCache = _localDriveManager.LoadTransferAnalyticItemsCache();
                var eventsCache = _localDriveManager.LoadEventsCache();

                // When all three caches are empty, sending is skipped, but the lists are still
                // saved back below.
                if (analyticItemsCache.Count > 0 || transferAnalyticItemsCache.Count > 0 || eventsCache.Count > 0)
                {
                    // These checks only log and do not trim the caches. They share one try block,
                    // so the first overflow found skips the checks that follow it. For example, an
                    // oversized analytics cache means the transfer and event caches are not
                    // checked in that run.
                    try
                    {
                        if (analyticItemsCache.Count > AppConfig.MaxOfflineStoreRecords) throw new OfflineStoreOverflowException($"Analytics Offline Store overflowed (more then {AppConfig.MaxOfflineStoreRecords} records)!!!");
                        if (transferAnalyticItemsCache.Count > AppConfig.MaxOfflineStoreRecords) throw new OfflineStoreOverflowException($"Transfer Analytics Offline Store overflowed (more then {AppConfig.MaxOfflineStoreRecords} records)!!!");
                        if (eventsCache.Count > AppConfig.MaxOfflineStoreRecords) throw new OfflineStoreOverflowException($"Events Offline Store overflowed (more then {AppConfig.MaxOfflineStoreRecords} records)!!!");
                    }
                    catch (OfflineStoreOverflowException ex)
                    {
                        _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "TrySendCachedAnalyticsAsync"));
                    }

                    // Iterating over an array copy allows removal from the list during the loop.
                    // Each resend passes useCache false, so a failed entry stays in the list once
                    // rather than being appended again. For example, with three cached items where
                    // the second fails, only that one remains to be saved.
                    foreach (var item in analyticItemsCache.ToArray())
                    {
                        if (SendAnalyticsItem(item, false)) analyticItemsCache.Remove(item);
                    }

                    foreach (var item in transferAnalyticItemsCache.ToArray())
                    {
                        if (SendTransferAnalyticsItem(item, false)) transferAnalyticItemsCache.Remove(item);
                    }

                    foreach (var item in eventsCache.ToArray())
                    {
                        if (SendEventItem(item, false)) eventsCache.Remove(item);
                    }
                }

                // Saves what is left in each list, which drops sent entries and keeps failed ones
                // for the next run. The empty catch below swallows errors from loading, sending or
                // saving, so the returned task never faults.
                _localDriveManager.SaveAnalyticItemsCache(analyticItemsCache);
                _localDriveManager.SaveTransferAnalyticItemsCache(transferAnalyticItemsCache);
                _localDriveManager.SaveEventsCache(eventsCache);
            }
            catch
            {
            }
        }
    }
}
