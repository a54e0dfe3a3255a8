/*
 * Acts as the client for the cloud service over HTTP: it logs the user in, authorizes the user by
 * loading company, user and sales point data into settings, and fetches market, bundle, offer,
 * update and media data. It also downloads files to disk and sends statistics, errors and uploads.
 * Nearly every server call first checks the stored credentials for expiry and takes an access
 * token from them, so a successful login through HandleSuccessfulLoginAsync must come before those
 * calls. Downloads share one routine that probes connectivity, attaches a bearer token, streams to
 * disk, reports status to an optional progress reporter and deletes files it left half written.
 * The online flag, the authorization flag and the credentials are shared fields, and changes to
 * them raise the public events. Several fetches also write their server data to the local drive in
 * a task started without awaiting it.
 */
using PackageAssistant.Api.Models;
using PackageAssistant.Api.Models.JWT;
using PackageAssistant.Data.Enums;
using PackageAssistant.DI.Interfaces;
using PackageAssistant.ViewModels.Controls;
using Plugin.Localization;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace App
{
    /// <summary>
    /// Provides methods to work with the CloudStorage API
    /// </summary>
    internal class CloudStorageManager : ICloudStorageManager, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Null until HandleSuccessfulLoginAsync runs. It is replaced on each login and disposed
        /// and set back to null by DisposeUserCredentials. Most server methods call ThrowIfExpired
        /// or GetAccessTokenAsync on it without a null check, so they need a prior login.
        /// </summary>
        private UserCredentialDataModel userCredentials;
        /// <summary>
        /// Backing field for IsConnectionOnline. It is written only through that setter, which
        /// CheckOnline and CheckOnlineAsync feed from a network probe.
        /// </summary>
        private bool isOnline;
        /// <summary>
        /// Becomes true only at the end of a full AuthorizeCommandAsync run or through
        /// SetIsAuthorizedInOfflineMode. LogoutAsync clears it.
        /// </summary>
        private bool isAuthorized;
        /// <summary>
        /// Guards the write of isOnline together with the ConnectionStatusChanged raise in the
        /// IsConnectionOnline setter. The equality check before the lock is not covered by it.
        /// </summary>
        private readonly object locker = new object();
        private readonly ISettingManager _settingsManager;
        private readonly ILocalDriveManager _localDriveManager;
        private readonly ILoggingManager _loggingManager;

        /// <summary>
        /// Applied in the constructor as the ServicePoint connection limit for the market host.
        /// HttpWebRequest calls to that host therefore share at most 4 open connections.
        /// </summary>
        private const int MAX_CONNECTION = 4;
        /// <summary>
        /// Used in SyncPackagesCommand as MaxDegreeOfParallelism, so two apps download at the same
        /// time there.
        /// </summary>
        private const int MAX_ATTEMPT = 2;

        #endregion

        #region Public Events

        /// <summary>
        /// Raised with the previous and new values, and only when the online flag actually changes.
        /// </summary>
        public event EventHandler<FlagsChangedEventArgs> ConnectionStatusChanged;
        /// <summary>
        /// Raised by a login whose result flips the authenticated state, and by every logout
        /// whether or not the state changed.
        /// </summary>
        public event EventHandler UserAuthenticatedStatusChanged;
        public event EventHandler UserAuthorizedStatusChanged;

        #endregion

        #region Public Methods

        public CloudStorageManager(ILoggingManager loggingManager, ILocalDriveManager localDriveManager, ISettingManager settingManager)
        {
            _loggingManager = loggingManager;
            _localDriveManager = localDriveManager;
            _settingsManager = settingManager;
            // The limit is set per host on the process-wide ServicePointManager, so it holds for
            // every HttpWebRequest to that host, including those made by WebRequest.CreateHttp
            // below.
            var point = ServicePointManager.FindServicePoint(new Uri(Endpoints.MarketHost));
            point.ConnectionLimit = MAX_CONNECTION;
            isAuthorized = false;
        }

        /// <summary>
        /// The setter is private and raises UserAuthorizedStatusChanged only on a real change, so
        /// setting true twice in a row raises the event once.
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                return isAuthorized;
            }
            private set
            {
                if (isAuthorized != value)
                {
                    isAuthorized = value;
                    UserAuthorizedStatusChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool IsConnectionOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                // The early comparison keeps repeated probe results from raising
                // ConnectionStatusChanged again when nothing changed.
                if (value != isOnline)
                {
                    // Captured before the write so the event arguments and the log entry both
                    // carry the old value.
                    var previousValue = isOnline;

                    try
                    {
                        // Handlers run while the lock is held, so a slow handler delays any other
                        // thread that is trying to change the flag.
                        lock (locker)
                        {
                            isOnline = value;
                            ConnectionStatusChanged?.Invoke(this, new FlagsChangedEventArgs(previousValue, isOnline));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only exceptions thrown by event handlers can reach this point. isOnline
                        // already holds the new value by then, so the logged IsOnline entry, which
                        // is read back through the property, shows the new value.
                        var wrappedException = new ExceptionDetails(
                            ex,
                            new Dictionary<string, object>
                            {
                                { "preIsOnlineValue", previousValue },
                                { "IsOnline", IsConnectionOnline }
                            },
                            "IsOnline");

                        _loggingManager.WriteLocal(wrappedException, true);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a fingerprint whose Size and Md5Hash come from the response headers, but only
        /// when the whole body was written without cancellation. Every other outcome returns an
        /// empty hash and size 0 and reports the reason through the optional reporter. An existing
        /// target file returns the empty fingerprint too, so callers that must tell "already
        /// present" from "failed" check File.Exists, as DownloadPlayerMediaAsync does.
        /// </summary>
        private async Task<FileFingerprint> DownloadFileFromServerAsync(string filePath, string targetPath, CancellationToken cancellationToken, IDownloadProgressReporter progressReporter = null, bool logExceptions = true)
        {
            // Preparing result.
            var result = new FileFingerprint
            {
                Md5Hash = string.Empty,
                Size = 0
            };

            var token = string.Empty;

            // Re-probes the network before every download. The IsConnectionOnline check below then
            // sees a fresh value, and ConnectionStatusChanged fires if it changed.
            await CheckOnlineAsync();
            progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.NotStarted);

            // A file already on disk is never downloaded again or overwritten. Such targets are
            // refreshed only after something else deletes them.
            if (File.Exists(targetPath))
            {
                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.FileAlreadyExists);
                return result;
            }

            if (!IsConnectionOnline)
            {
                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.NoConnection);
                return result;
            }

            // Dereferences userCredentials, so a login must have happened. An expired token
            // reports InternalError without sending any request.
            if (userCredentials.TokenIsExpired)
            {
                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InternalError);
                return result;
            }

            // ServerUnavailableException while refreshing the token is swallowed. The empty token
            // is then caught by the check below and reported as InternalError.
            try
            {
                token = await userCredentials.GetAccessTokenAsync();
            }
            catch (ServerUnavailableException) { }

            // No token.
            if (string.IsNullOrEmpty(token))
            {
                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InternalError);
                return result;
            }

            // The folder must exist before File.Create below, or creating the target would throw.
            _localDriveManager.EnsureFolderExists(Path.GetDirectoryName(targetPath));

            var request = WebRequest.CreateHttp(filePath);

            // HttpMethod.Get.ToString() yields "GET".
            request.Method = HttpMethod.Get.ToString();
            request.Headers.Add(HttpRequestHeader.Authorization, $"Bearer {token}");

            long totalBytes = 0;
            var md5Hash = string.Empty;
            // A 10 MiB fallback, used only when the size computed from Content-Length comes out as
            // 0.
            var bufferSize = (1024 * 1024 * 10);
            var isFileIncomplete = false;

            // Cancellation is checked here and between reads. The token is not passed to
            // GetResponseAsync or ReadAsync, so a pending request or read is not interrupted by
            // it.
            if (cancellationToken.IsCancellationRequested)
            {
                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.Failed);
                return result;
            }

            try
            {
                // The response is obtained first, so a request that throws never creates the file.
                // File.Create then creates or truncates the target before the status code is
                // inspected.
                using (var response = await request.GetResponseAsync())
                using (var destinationStream = File.Create(targetPath))
                {
                    // Set as soon as the file exists. Every path except the completed OK download
                    // leaves it true, and the file is then deleted after both using blocks have
                    // closed it. This covers non-OK statuses, cancellation and read or write
                    // errors.
                    isFileIncomplete = true;
                    if (response is HttpWebResponse httpWebResponse)
                    {
                        if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                        {
                            progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.Downloading);
                            // A missing or unparsable Content-Length leaves totalBytes at 0.
                            long.TryParse(httpWebResponse.Headers.Get("Content-Length"), out totalBytes);
                            md5Hash = httpWebResponse.Headers.Get("Md5-Hash") ?? string.Empty;
                            // Sizes the buffer at about one hundredth of the body. For example,
                            // 5,000,000 bytes gives 5,000,000 / 100 + 1 = 50,001 bytes, so the
                            // copy takes about 100 reads. The +1 keeps the value above zero.
                            var bufferSizeDynamic = Convert.ToInt32(totalBytes / 100) + 1;
                            bufferSize = bufferSizeDynamic == 0 ? bufferSize : bufferSizeDynamic;
                            var data = new byte[bufferSize];

                            using (var responseStream = httpWebResponse.GetResponseStream())
                            {
                                var totalBytesReaded = 0L;
                                var bytesRead = 0;
                                while ((bytesRead = await responseStream.ReadAsync(data, 0, data.Length)) > 0)
                                {
                                    await destinationStream.WriteAsync(data, 0, bytesRead);
                                    totalBytesReaded += bytesRead;

                                    // Stops after the current chunk. The partial file is deleted
                                    // later because isFileIncomplete stays true.
                                    if (cancellationToken.IsCancellationRequested)
                                        break;
                                }

                                responseStream.Close();
                            }


                            if (cancellationToken.IsCancellationRequested)
                            {
                                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.Failed);
                            }
                            else
                            {
                                // The reported size is the Content-Length header value, not the
                                // number of bytes counted. The hash is the server's Md5-Hash
                                // header and is not computed from the file.
                                result.Size = totalBytes;
                                result.Md5Hash = md5Hash;

                                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.Completed);
                                isFileIncomplete = false;
                            }
                        }
                        else
                        {
                            // HttpWebRequest normally throws WebException for error statuses, so
                            // these branches handle only non-OK responses that come back without
                            // throwing. The catch below handles the thrown 403 case.
                            if (httpWebResponse.StatusCode == HttpStatusCode.Forbidden)
                            {
                                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InsufficientPermission);
                            }
                            else
                            {
                                progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InternalError);
                            }
                        }
                    }
                    else
                    {
                        progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InternalError);
                    }

                    response.Close();
                }
            }
            catch (Exception ex)
            {
                // Probes again so a lost connection can be told apart from a server or file error.
                await CheckOnlineAsync();

                if (logExceptions)
                {
                    ExceptionDetails wrappedException = new ExceptionDetails(
                    ex,
                    new Dictionary<string, object>
                    {
                        { "IsOnline", IsConnectionOnline },
                        { "Downloading URL", filePath },
                        { "TargetPath", targetPath }
                    });

                    _loggingManager.WriteLocal(wrappedException, true);
                }

                // The order of checks matters: offline wins, then a failure in the middle of a
                // transfer, then a 403 carried inside WebException. Everything else becomes
                // InternalError. With no reporter the Downloading test compares null and falls
                // through.
                if (!IsConnectionOnline)
                {
                    progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.NoConnection);
                }
                else if (progressReporter?.GetCurrentDownloadStatus() == ExtendedDownloadStatus.Downloading)
                {
                    progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.Failed);
                }
                else if ((ex as WebException)?.Response is HttpWebResponse { StatusCode: HttpStatusCode.Forbidden })
                {
                    progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InsufficientPermission);
                }
                else
                {
                    progressReporter?.SetCurrentDownloadStatus(ExtendedDownloadStatus.InternalError);
                }
            }

            // A file left half written would pass for a downloaded one on the next call.
            if (isFileIncomplete)
                File.Delete(targetPath);

            // Runs after the catch and the cleanup for every request that was actually attempted.
            // The early returns above skip it.
            progressReporter?.CompleteDownloadFile();

            return result;
        }

        /// <summary>
        /// Downloads the icon for the given server id. The fingerprint is discarded and exceptions
        /// are logged.
        /// </summary>
        private async Task DownloadFileAsync(string appId, string targetPath, CancellationToken cancellationToken, IDownloadProgressReporter progressReporter = null)
        {
            var filePath = Endpoints.MobileAppIconById(appId);

            await DownloadFileFromServerAsync(filePath, targetPath, cancellationToken, progressReporter, true);
        }

        /// <summary>
        /// Targets LocalPath joined with FileName and reports progress to the given reporter. The
        /// default logExceptions of true applies.
        /// </summary>
        private async Task DownloadFileWithSourceAsync(ApkFileInfo apkFileInfo, CancellationToken cancellationToken, IDownloadProgressReporter progressReporter = null)
        {
            var filePath = Endpoints.RetailMarketApkDownload(apkFileInfo);
            var localPath = Path.Combine(apkFileInfo.LocalPath, apkFileInfo.FileName);

            await DownloadFileFromServerAsync(filePath, localPath, cancellationToken, progressReporter);
        }

        /// <summary>
        /// Synchronous download that can resume. If the target already has bytes, it opens in
        /// append mode and asks the server for the rest with a Range header. For example, with
        /// 3,000,000 bytes on disk the request starts at offset 3,000,000 and new bytes are
        /// appended. It returns true only when the response ContentLength is non-zero (an unknown
        /// length, -1, also counts) and the stream was read to the end. Only WebException is
        /// caught; file errors propagate to the caller.
        /// </summary>
        private bool DownloadFile(string fileUrl, string targetPath)
        {
            var isDownloaded = false;

            // Unlike DownloadFileFromServerAsync, this path uses the boolean result of
            // EnsureFolderExists and gives up when it is false.
            if (!_localDriveManager.EnsureFolderExists(Path.GetDirectoryName(targetPath)))
            {
                _loggingManager.WriteLogLocal("Unsuccessful attemt to download the file to " + targetPath);
                return isDownloaded;
            }

            long existingLength = 0;

            if (File.Exists(targetPath))
            {
                existingLength = new FileInfo(targetPath).Length;
            }

            // Append mode requires write-only access, which the FileStream below uses.
            // FileShare.ReadWrite lets other handles open the file while it is being written.
            var fileMode = existingLength > 0 ? FileMode.Append : FileMode.Create;

            using (var fileStream = new FileStream(targetPath, fileMode, FileAccess.Write, FileShare.ReadWrite))
            {
                var request = WebRequest.CreateHttp(fileUrl);
                // A new file still sends a range starting at 0.
                request.AddRange(existingLength);
                request.UserAgent = "hkFbnPBoXK5N : " + DateTime.Now.ToString();

                try
                {
                    using (var response = request.GetResponse())
                    using (var responseStream = response.GetResponseStream())
                    {
                        if (response.ContentLength != 0)
                        {
                            // A fixed 2,048,000-byte copy buffer.
                            var buffer = new byte[2048 * 1000];
                            var bytesRead = 0;

                            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, bytesRead);
                            }

                            isDownloaded = true;
                        }
                    }
                }
                catch (WebException ex)
                {
                    _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "DownloadFile"), true);
                    isDownloaded = false;
                }
            }

            return isDownloaded;
        }

        /// <summary>
        /// Downloads the app's files one after another and passes the Apk itself as the progress
        /// reporter. Each file's status overwrites the previous one on the same object, so the last
        /// file's status is what remains.
        /// </summary>
        private async Task DownloadApkAsync(Apk apk, CancellationToken cancellationToken)
        {
            foreach (var apkFileInfo in apk.ApkFilesInfo)
            {
                await DownloadFileWithSourceAsync(apkFileInfo, cancellationToken, apk);
            }
        }

        /// <summary>
        /// Reads the cached flag only, without probing. Callers that need a current answer call
        /// CheckOnline first, as the upload methods below do.
        /// </summary>
        public void ThrowIfOffline()
        {
            if (!IsConnectionOnline)
                throw new OfflineException();
        }

        public async Task CheckOnlineAsync()
        {
            // The probe result goes through the IsConnectionOnline setter, so listeners hear about
            // changes.
            IsConnectionOnline = await NetworkChecker.CheckConnectionAsync(3000, 2, AppSettings.Settings.OnlineCheckUrl);
        }

        public void CheckOnline()
        {
            IsConnectionOnline = NetworkChecker.CheckConnection(3000, 2, AppSettings.Settings.OnlineCheckUrl);
        }

        /// <summary>
        /// Reads the authenticated state before swapping credentials so the event fires only when
        /// the new token changes it. The old credentials are disposed before the new ones are
        /// built.
        /// </summary>
        public async Task HandleSuccessfulLoginAsync(TokenResponse tockenResponce)
        {
            var isAuthenticated = IsUserAuthenticated;

            // Free memory
            if (userCredentials != null)
                userCredentials.Dispose();
            userCredentials = await UserCredentialDataModel.GetInstanceAsync(tockenResponce, _loggingManager);

            if (isAuthenticated != IsUserAuthenticated)
                UserAuthenticatedStatusChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Computed on every read: there must be credentials and their token must not be expired.
        /// </summary>
        public bool IsUserAuthenticated
        {
            get
            {
                return userCredentials != null && !userCredentials.TokenIsExpired;
            }
        }

        public string CurrentUserEmail
        {
            get { return userCredentials?.UserEmail ?? string.Empty; }
        }

        /// <summary>
        /// These four members only mirror the properties above under other names and return the
        /// same values.
        /// </summary>
        public bool IsOnline => IsConnectionOnline;

        public bool UserIsAuthenticated => IsUserAuthenticated;

        public bool UserIsAuthorized => IsAuthorized;

        public string EmailFromUserCredentials => CurrentUserEmail;

        /// <summary>
        /// Blocks the calling thread on each icon download in turn. IconIsLoading is true only
        /// while that apk's icon is being fetched. Cancellation is checked between apks, and the
        /// same token is also passed down to the download.
        /// </summary>
        public void EnsureIconsExistsFor(List<Apk> apks, CancellationToken cancellationToken)
        {
            foreach (var apk in apks.Where(a => !a.IconExist))
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                apk.IconIsLoading = true;
                DownloadFileAsync(apk.ServerId, apk.FullIconFilePath, cancellationToken).Wait();
                apk.IconIsLoading = false;
            }
        }

        // The market and the bundles kept by the last synchronization, so the market shows before
        // (or without) the server's answer.
        public void FindLastUploadedPackageFile(bool withFilters)
        {
            // The market is always replaced from the saved copy. The saved bundles are applied
            // only when withFilters is true.
            PackageAssistant.DI.ServiceLocator.ApkManager.SetNewMarket(_localDriveManager.LoadApksInfo());
            if (withFilters)
                PackageAssistant.DI.ServiceLocator.FiltersManager.SetNewGlobalFilters(_localDriveManager.LoadGlobalApkFilters());
        }

        // Downloads the APK files that are missing or broken, reporting the share of apps done.
        public async Task<List<Apk>> EnsureFilesExistsForApkAsync(List<Apk> apks, CancellationToken cancellationToken, Func<int, Task> listener, Action<List<Apk>> callback)
        {
            // The selection is fixed once at the start. The listener receives the percentage done
            // before each app: with 4 apps it receives 0, 25, 50 and 75, never 100. After
            // cancellation, the callback and the return value still receive the whole selected
            // list, including apps that were not downloaded.
            var apksForDownloading = apks.Where(a => a.IsNeedToDownload).ToList();
            for (var i = 0; i < apksForDownloading.Count && !cancellationToken.IsCancellationRequested; i++)
            {
                await listener(i * 100 / apksForDownloading.Count);
                await DownloadApkAsync(apksForDownloading[i], cancellationToken);
            }

            callback?.Invoke(apksForDownloading);
            return apksForDownloading;
        }


        /// <summary>
        /// Attempts to authenticate the user with a username and password.
        /// </summary>
        /// <param name="loginCredentials">The credentials to use to log in</param>
        public async Task<LoginResult> LoginAsync(LoginCredentialsApiModel loginCredentials)
        {
            _loggingManager.WriteLogLocal("Start Login");

            JwtPayloadApiModel userData = null;

            WebRequestResult<TokenResponse> webRequestResult = null;

            try
            {
                webRequestResult = await HttpHelper.PostAsync<TokenResponse>(
                   Endpoints.OAuthLogin,
                   CancellationToken.None,
                   loginCredentials);
            }
            catch (ServerUnavailableException ex)
            {
                webRequestResult = new WebRequestResult<TokenResponse>();
                webRequestResult.ErrorMessage = "ServerInnerException: " + ex.Message;
            }

            if (!webRequestResult.Successful)
            {
                return new LoginResult(false, false);
            }

            userData = webRequestResult.ServerResponse.getJwtPayloadData();

            webRequestResult.ServerResponse.UserEmail = userData?.Email ?? loginCredentials.UsernameOrEmail;

            await HandleSuccessfulLoginAsync(webRequestResult.ServerResponse);

            return new LoginResult(IsUserAuthenticated, userData?.UserHaveDefaultPassword ?? false);
        }

        /// <summary>
        /// An exception from any step, including an expired token or a rejected response, is logged
        /// and returned as (false, message). The response is closed in finally on every path where
        /// it was obtained.
        /// </summary>
        public async Task<Tuple<bool, string>> ChangePasswordAsync(string newPassword)
        {
            HttpWebResponse response = null;

            try
            {
                userCredentials.ThrowIfExpired();
                var authToken = await userCredentials.GetAccessTokenAsync();

                response = await HttpHelper.PostAsync(Endpoints.UsersResetPassword,
                    CancellationToken.None,
                    new ChangePasswordApiModel() { email = userCredentials.UserEmail, newPassword = newPassword },
                    null,
                    authToken);

                HttpResponseExtensions.EnsureOk(response);

                return new Tuple<bool, string>(true, "Success!");
            }
            catch (Exception ex)
            {
                var wrappedException = new ExceptionDetails(
                    ex,
                    new Dictionary<string, object>
                    {
                        { "IsOnline", IsConnectionOnline }
                    });
                _loggingManager.WriteLocal(wrappedException, true);
                return new Tuple<bool, string>(false, ex.Message);
            }
            finally
            {
                if (response is HttpWebResponse res)
                {
                    res.Close();
                    res.Dispose();
                }
            }
        }

        /// <summary>
        /// The steps run in order: probe connectivity, check credentials, load the first company
        /// into global settings, then (unless only global settings are wanted) match the user by
        /// email, load the user's sales point and mark the user as authorized. The
        /// loadOnlyGlobalSettings path returns true without setting IsAuthorized. Settings are
        /// saved locally in finally on every path, including after a partial run or a failure.
        /// </summary>
        public async Task<bool> AuthorizeCommandAsync(bool loadOnlyGlobalSettings)
        {
            string token;
            try
            {
                await CheckOnlineAsync();
                if (!IsConnectionOnline)
                    throw new Exception("Can't get data in AuthorizeCommandAsync. User isn't online.");

                // This is one of the few methods that null-checks the credentials. The generic
                // exception it throws is logged and becomes false rather than being rethrown.
                if (userCredentials == null || userCredentials.TokenIsExpired)
                    throw new Exception("TokenIsExpired");

                token = await userCredentials.GetAccessTokenAsync();

                var companyResult =
                    await HttpHelper.GetAsync<ApiEnumerableResponse<CompanyApiModel[]>>(
                        Endpoints.CompanyRoot, null, token);

                if (!companyResult.Successful)
                    throw new OfflineException("Can't get information about company. " + companyResult.ErrorMessage);

                // Only the first company returned is used. An empty list throws, which is logged
                // and becomes false.
                var company = companyResult.ServerResponse.Data.FirstOrDefault() ??
                              throw new Exception("Can't get currentCompanyInformation !!!");


                _settingsManager.ConfigureGlobalSettings(company);

                if (loadOnlyGlobalSettings)
                    return true;

                var userResult =
                    await HttpHelper.GetAsync<ApiEnumerableResponse<UserApiModel[]>>(
                        Endpoints.UsersRoot, null, token);

                if (!userResult.Successful)
                    throw new OfflineException("Can't authorize user !!! With result Message: " + userResult.ErrorMessage);

                // Matches with a case-sensitive, exact email comparison. When no user matches, the
                // user settings are left as they were and the flow continues with the previously
                // stored CurrentUser.
                var apiUser = userResult.ServerResponse.Data.Where(user => user.email.Equals(userCredentials.UserEmail)).FirstOrDefault();

                if (apiUser != null)
                {
                    await _settingsManager.ConfigureUserAsync(apiUser);
                }

                // An empty ServerId skips the sales point step, but authorization still succeeds.
                var currentAppId = _settingsManager.LocalSettings.CurrentUser.ServerId;

                if (!String.IsNullOrEmpty(currentAppId))
                {
                    var salesPointResult =
                        await HttpHelper.GetAsync<ApiEnumerableResponse<SalesPointApiModel[]>>(
                            Endpoints.SalesPointsByCompany(_settingsManager.GlobalSettings.CompanyId), null, token);

                    if (!salesPointResult.Successful)
                        throw new OfflineException("Can't get information about sales points !!! With result Message: " + salesPointResult.ErrorMessage);

                    // Takes the first sales point whose userIds contain the user's id. When none
                    // matches, null is passed on to ConfigureFromSalesPointInfoAsync.
                    var salesPointInfo = salesPointResult.ServerResponse.Data.Where(sp => sp.userIds.Contains(currentAppId)).FirstOrDefault();

                    await _settingsManager.ConfigureFromSalesPointInfoAsync(salesPointInfo);
                }

                IsAuthorized = true;

                return true;
            }
            catch (Exception ex)
            {
                // These three types are rethrown for callers such as
                // PrepareToUserAuthorizationAsync to handle. Every other exception is logged and
                // turned into false.
                if ((ex is ServerUnavailableException) || (ex is OfflineException) || (ex is UserNotActiveException))
                {
                    throw;
                }

                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "AuthorizeCommandAsync"), true);

                return false;
            }
            finally
            {
                _settingsManager.SaveSettingsLocal();
            }
        }

        /// <summary>
        /// Runs the full authorization. An inactive user is logged out and, unless silenceMode is
        /// set, shown a dialog. Server-unavailable and offline errors are only logged. In all these
        /// cases the result is false; AuthorizeCommandAsync itself rethrows only these three
        /// exception types.
        /// </summary>
        public async Task<bool> PrepareToUserAuthorizationAsync(bool silenceMode)
        {
            try
            {
                return await AuthorizeCommandAsync(false);
            }
            catch (UserNotActiveException)
            {
                await LogoutAsync();
                if (!silenceMode)
                    await DialogPresenter.ShowInactiveUser();
            }
            catch (Exception ex) when (ex is ServerUnavailableException || ex is OfflineException)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "PrepareToUserAuthorizationAsync"), true);
            }
            return false;
        }

        /// <summary>
        /// Clears authorization, which raises its event if it changed, then drops the credentials
        /// and raises the authenticated event unconditionally. Only then does it clear the folders.
        /// The &amp;&amp; short-circuits, so the settings folder is not cleared when clearing the
        /// auth folder fails, and the method returns false.
        /// </summary>
        public async Task<bool> LogoutAsync()
        {
            await Task.Delay(0).ConfigureAwait(false);

            IsAuthorized = false;
            DisposeUserCredentials();
            UserAuthenticatedStatusChanged?.Invoke(this, EventArgs.Empty);

            var result = _localDriveManager.ClearFolder(AppPaths.AuthFolder, true)
                        && _localDriveManager.ClearFolder(AppPaths.SettingsFolder, true);

            return result;
        }

        /// <summary>
        /// After this call IsUserAuthenticated reads false and CurrentUserEmail reads empty.
        /// Methods that use the field without a null check need a new login first.
        /// </summary>
        public void DisposeUserCredentials()
        {
            userCredentials?.Dispose();
            userCredentials = null;
        }

        public void Dispose()
        {
            DisposeUserCredentials();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Exceptions from the token or the request propagate to the caller. The request is
        /// cancelled after 2 seconds, and EnsureCreated checks the response status.
        /// </summary>
        public async Task SendAnalyticsItemAsync(AnalyticsItemApiModel analyticsItem)
        {
            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(2));

            using (var httpWebResponse = await HttpHelper.PostAsync(Endpoints.StatisticReportsRoot,
                cancelToken.Token, analyticsItem, null, authToken))
            {
                HttpResponseExtensions.EnsureCreated(httpWebResponse);
            }
        }

        /// <summary>
        /// Same flow as SendAnalyticsItemAsync, with its own 2-second limit and endpoint.
        /// </summary>
        public async Task SendTransferAnalyticsItemAsync(TransferAnalyticsItemApiModel transferAnalyticsItemApiModel)
        {
            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(2));

            using (var httpWebResponse = await HttpHelper.PostAsync(Endpoints.StatisticTransferReports,
                cancelToken.Token, transferAnalyticsItemApiModel, null, authToken))
            {
                HttpResponseExtensions.EnsureCreated(httpWebResponse);
            }
        }

        /// <summary>
        /// Unlike the two analytics senders, this request has no time limit.
        /// </summary>
        public async Task SendEventsItemAsync(EventItemApiModel eventItem)
        {
            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            using (var httpWebResponse = await HttpHelper.PostAsync(Endpoints.StatisticEventsRoot,
                CancellationToken.None, eventItem, null, authToken))
            {
                HttpResponseExtensions.EnsureCreated(httpWebResponse);
            }
        }

        /// <summary>
        /// Converts each app using the current sales point id and drops apps that convert to null.
        /// The raw server list, not the filtered one, is saved to disk in a task that is started
        /// but not awaited, so its errors are not seen here. A failed response throws
        /// OfflineException.
        /// </summary>
        public async Task<List<Apk>> GetMarketInfoAsync()
        {
            _loggingManager.WriteLogLocal("Load Apks From Market");

            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiEnumerableResponse<List<MobileAppInfo>>>(Endpoints.RetailMarketByCompany(_settingsManager.GlobalSettings.CompanyId),
                    null, authToken);

            if (response.Successful)
            {
                var filteredList = response.ServerResponse.Data.Select(app => app.ToPAApk(_settingsManager.LocalSettings.CurrentUser.SalesPointId, _localDriveManager, _loggingManager)).Where(a => a != null).ToList();

                new Task(() => _localDriveManager.SaveApksInfo(response.ServerResponse.Data)).Start();

                return filteredList;
            }
            else
            {
                throw new OfflineException("GetApksFromMarketAsync (Server responce Exception): " + response.ErrorMessage);
            }
        }

        /// <summary>
        /// Converts every bundle to a filter and saves the raw bundles in a background task. A
        /// failed response throws OfflineException. This URL is built from Settings rather than
        /// from Endpoints.
        /// </summary>
        public async Task<List<GlobalApkFilter>> LoadFiltersAsync()
        {
            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiEnumerableResponse<List<BundleApiModel>>>(Settings.CloudGetBundlesURL(_settingsManager.GlobalSettings.CompanyId),
                    null, authToken);

            List<GlobalApkFilter> result = new List<GlobalApkFilter>();

            if (response.Successful)
            {
                foreach (var bundle in response.ServerResponse.Data)
                {
                    result.Add(bundle.ToPAApkFilter());
                }

                new Task(() => _localDriveManager.SaveApkFilters(response.ServerResponse.Data)).Start();

                return result;
            }
            else
            {
                throw new OfflineException("GetApksFromMarketAsync (Server responce Exception): " + response.ErrorMessage);
            }
        }

        /// <summary>
        /// Downloads all given apps on a thread-pool task, two at a time, with each worker blocking
        /// on the async download. The second OrderBy becomes the primary key and LINQ sorting is
        /// stable, so apps with Required true come first and each group stays in name order. For
        /// example, [C required, A, B required] becomes [B, C, A]. Cancellation ends the method
        /// quietly; other download exceptions surface as AggregateException.
        /// </summary>
        public async Task SyncPackagesCommand(List<Apk> apks, Action<int> listener, CancellationToken cancellationToken)
        {
            try
            {
                // Required first.
                await Task.Run(() =>
                {
                    try
                    {
                        Parallel.ForEach(apks.OrderBy(a => a.Name).OrderBy(a => a.Required == false), new ParallelOptions { MaxDegreeOfParallelism = MAX_ATTEMPT, CancellationToken = cancellationToken }, apk =>
                        {
                            DownloadApkAsync(apk, cancellationToken).Wait();
                        });
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }, cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }

        /// <summary>
        /// An empty array is returned unchanged, without checking credentials or touching the
        /// network. Otherwise the POST helper is told through its configuration callback to send
        /// PUT, the request is cancelled after 4 seconds, and the server's stored attributes are
        /// returned. Any failed result throws.
        /// </summary>
        public async Task<SalesPointAttribute[]> SaveSalesPointAttributesAsync(SalesPointAttribute[] salesPointAttributes)
        {
            if (salesPointAttributes.Length == 0)
            {
                return salesPointAttributes;
            }

            userCredentials.ThrowIfExpired("Tocken Is Expired");

            var token = await userCredentials.GetAccessTokenAsync();

            var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(4));

            WebRequestResult<ApiEnumerableResponse<SalesPointAttribute[]>> result =
                await HttpHelper.PostAsync<ApiEnumerableResponse<SalesPointAttribute[]>>(Endpoints.RetailSalesPointAttributes,
                    cancelToken.Token,
                    salesPointAttributes,
                    httpWebRequest =>
                    {
                        httpWebRequest.Method = HttpMethod.Put.ToString();
                    },
                    token);

            if (!result.Successful)
            {
                throw new Exception(result.ErrorMessage);
            }

            return result.ServerResponse.Data;
        }

        /// <summary>
        /// Same pattern as SaveSalesPointAttributesAsync, but the request is cancelled after 2
        /// seconds.
        /// </summary>
        public async Task<UserAttribute[]> SaveUsersAttributesAsync(UserAttribute[] userAttributes)
        {
            if (userAttributes.Length == 0)
            {
                return userAttributes;
            }

            userCredentials.ThrowIfExpired("Tocken Is Expired");

            var token = await userCredentials.GetAccessTokenAsync();

            CancellationTokenSource cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(2));

            WebRequestResult<ApiEnumerableResponse<UserAttribute[]>> result = await HttpHelper.PostAsync<ApiEnumerableResponse<UserAttribute[]>>(Endpoints.UserAttributesRoot,
                cancelToken.Token,
                userAttributes,
                webRequest => webRequest.Method = HttpMethod.Put.ToString(),
                token);

            if (!result.Successful)
            {
                throw new Exception(result.ErrorMessage);
            }

            return result.ServerResponse.Data;
        }

        /// <summary>
        /// Returns null when the request fails, the server reports the app as not found, the server
        /// is unavailable or the refresh token has expired. Other exception types propagate to the
        /// caller.
        /// </summary>
        public async Task<MarketAppInfo> GetApkDescriptionAsync(string packageName, string localizationCode)
        {
            try
            {
                userCredentials.ThrowIfExpired();
                var authToken = await userCredentials.GetAccessTokenAsync();

                var result = await HttpHelper
                    .GetAsync<ApiResponse<MarketAppInfo>>(
                        Endpoints.MobileAppInfo(packageName, localizationCode),
                        null,
                        authToken);

                if (!result.Successful)
                {
                    _loggingManager.WriteLogLocal(result.ErrorMessage);
                    return null;
                }

                return result.ServerResponse.IsFound ? result.ServerResponse.Data : null;
            }
            catch (ServerUnavailableException ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "GetApkDescriptionAsync"), true);
                return null;
            }
            catch (RefreshTokenExpiredException ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "GetApkDescriptionAsync"), true);
                return null;
            }
        }

        /// <summary>
        /// Marks the user authorized without contacting the server and raises the event if the flag
        /// changes.
        /// </summary>
        public void SetIsAuthorizedInOfflineMode()
        {
            IsAuthorized = true;
        }

        /// <summary>
        /// Returns the server's string data for the created error record. A failed request or a
        /// response not marked as created throws.
        /// </summary>
        public async Task<string> SendErrorItemAsync(ErrorItemApiModel errorItem)
        {
            userCredentials.ThrowIfExpired("");
            var authToken = await userCredentials.GetAccessTokenAsync();

            WebRequestResult<ApiResponse<string>> result =
                await HttpHelper.PostAsync<ApiResponse<string>>(Endpoints.StatisticErrorsRoot,
                    CancellationToken.None,
                    errorItem,
                    null,
                    authToken);

            if (!result.Successful || !result.ServerResponse.IsCreated)
            {
                throw new Exception("Server sesponce not successfull");
            }

            return result.ServerResponse.Data;
        }

        /// <summary>
        /// Works only on packages that have a name and still show the default icon. Each icon is
        /// downloaded to "&lt;PackageName&gt;.png" only if missing, with download errors left
        /// unlogged. IconPath is set whenever the file exists afterwards, so icons saved earlier
        /// are reused. Returns the icons folder, or an empty string when offline or when the folder
        /// cannot be created.
        /// </summary>
        public async Task<string> LoadIconsForAsync(IReadOnlyCollection<InstalledPackage> installedPackages)
        {
            string fileDirectory;

            if (!IsConnectionOnline)
            {
                return string.Empty;
            }

            var installedPackagesWhichIsNotLoaded = installedPackages.Where(p => !string.IsNullOrEmpty(p.PackageName) && p.IsDefaultIcon).ToArray();

            if (!_localDriveManager.EnsureFolderExists(fileDirectory = AppPaths.IconsFolder))
            {
                return string.Empty;
            }

            foreach (var installedPackage in installedPackagesWhichIsNotLoaded)
            {
                var targetPath = Path.Combine(fileDirectory, installedPackage.PackageName + ".png");

                if (!File.Exists(targetPath))
                {
                    await DownloadFileFromServerAsync(Endpoints.MobileAppIconByPackage(installedPackage.PackageName), targetPath, CancellationToken.None, logExceptions: false);
                }

                if (File.Exists(targetPath))
                {
                    installedPackage.IconPath = targetPath;
                }
            }

            return fileDirectory;
        }

        /// <summary>
        /// Returns the logo's folder even when offline or when the download fails; only an empty
        /// directory path gives an empty string. Because the shared download routine skips existing
        /// files, a logo already on disk is not fetched again here.
        /// </summary>
        public async Task<string> LoadCompanyLogo(CancellationToken cancellationToken)
        {
            var directoryPath = Path.GetDirectoryName(Settings.CompanyImageFilePath);

            if (string.IsNullOrEmpty(directoryPath))
            {
                return string.Empty;
            }

            _localDriveManager.EnsureFolderExists(directoryPath);

            if (!IsConnectionOnline)
            {
                return directoryPath;
            }

            await DownloadFileFromServerAsync(Endpoints.CompanyLogo, Settings.CompanyImageFilePath, cancellationToken);

            return directoryPath;
        }

        /// <summary>
        /// Downloads offer icons one at a time into each offer's own IconPath, sharing a single
        /// cancellation token.
        /// </summary>
        public async Task LoadMarketingOfferIconsAsync(IReadOnlyCollection<MarketingOffer> marketingOffers, CancellationToken cancellationToken)
        {
            foreach (var marketingOffer in marketingOffers)
            {
                await DownloadFileFromServerAsync(Endpoints.TradeOfferIcon(marketingOffer.Id), marketingOffer.IconPath, cancellationToken);
            }
        }

        /// <summary>
        /// The converted offers are returned and also saved to disk in a background task. A failed
        /// response throws OfflineException.
        /// </summary>
        public async Task<List<MarketingOffer>> GetMarketingOffersAsync()
        {
            _loggingManager.WriteLogLocal("Load marketing offers");

            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiEnumerableResponse<List<RetailerCallApiModel>>>(
                Endpoints.TradeCallAccepted(_settingsManager.GlobalSettings.CompanyId),
                    null, authToken);

            if (response.Successful)
            {
                var offers = response.ServerResponse.Data.Select(offer => offer.ToMarketingOffer()).ToList();

                new Task(() => _localDriveManager.SaveMarketingOffers(offers)).Start();

                return offers;
            }
            else
            {
                throw new OfflineException("GetMarketingOffersAsync (Server responce Exception): " + response.ErrorMessage);
            }
        }

        /// <summary>
        /// Returns the basic offer preferences and saves them in a background task. A failed
        /// response throws OfflineException.
        /// </summary>
        public async Task<OfferPrefsApiModel> GetMarketingOfferPrefsAsync()
        {
            _loggingManager.WriteLogLocal("Load marketing offer prefs");

            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiResponse<OfferPrefsApiModel>>(
                Endpoints.TradeOfferPrefsBasic,
                    null, authToken);

            if (response.Successful)
            {
                var result = response.ServerResponse.Data;

                new Task(() => _localDriveManager.SaveMarketingOfferPrefs(result)).Start();

                return result;
            }
            else
            {
                throw new OfflineException("GetMarketingOfferPrefsAsync (Server responce Exception): " + response.ErrorMessage);
            }
        }

        /// <summary>
        /// Sends no access token, so it works without a login. Returns null when the response is
        /// unsuccessful or any exception occurs, logging only the exception case.
        /// </summary>
        public async Task<ClientUpdateApiModel> GetClientUpdateInfoAsync()
        {
            try
            {
                _loggingManager.WriteLogLocal("Load client update info");

                var response = await HttpHelper.GetAsync<ApiResponse<ClientUpdateApiModel>>(Endpoints.ClientUpdateInfo(_settingsManager.CurrentVersion.ToString(), _settingsManager.LocalSettings.CurrentLanguage), null, null);

                if (response.Successful)
                {
                    var result = response.ServerResponse.Data;

                    new Task(() => _localDriveManager.SaveClientUpdateInfo(result)).Start();

                    return result;
                }
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "GetClientUpdateInfoAsync"), true);
            }

            return null;
        }

        /// <summary>
        /// Downloads the installer to a temporary path with the resuming DownloadFile. On success
        /// it deletes the stored update info and any older installer, then moves the temporary file
        /// into place and returns that path. An error during the swap is logged and gives an empty
        /// string. A failed download removes the temporary file so the next attempt does not append
        /// to its leftovers.
        /// </summary>
        public string DownloadClientInstaller(ClientUpdateApiModel clientUpdateInfo)
        {
            string sourcePath = AppPaths.InstallerTempExePath;
            string targetPath = AppPaths.InstallerExePath;
            string oldFile = AppPaths.UpdateInfoPath;

            bool isDownloaded = DownloadFile(clientUpdateInfo.Url, sourcePath);

            if (isDownloaded)
            {
                try
                {
                    if (File.Exists(oldFile))
                    {
                        File.Delete(oldFile);
                    }

                    if (File.Exists(targetPath))
                    {
                        File.Delete(targetPath);
                    }

                    _loggingManager.WriteLogLocal($"Move Update File path: {sourcePath}; {targetPath}");

                    File.Move(sourcePath, targetPath);
                }
                catch (Exception e)
                {
                    ExceptionDetails wrappedException = new ExceptionDetails(
                        e,
                        new Dictionary<string, object>
                        {
                            { "Load Application File error: ", clientUpdateInfo.Version }
                        },
                        nameof(DownloadClientInstaller));

                    _loggingManager.WriteLocal(wrappedException, true);

                    return string.Empty;
                }

                return targetPath;
            }
            else
            {
                // Removing update file if exists
                try
                {
                    if (File.Exists(sourcePath))
                    {
                        _loggingManager.WriteLogLocal("Delete Exists Update File...");
                        File.Delete(sourcePath);
                    }
                }
                catch
                {
                    _loggingManager.WriteLogLocal($"Loading App Update failed (path={sourcePath}), and JSON not removed");
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the server's count for the company and the current sales point. A failed
        /// response throws OfflineException.
        /// </summary>
        public async Task<long> GetNumberOfConnectedPhonesPerCurrentMonthAsync()
        {
            _loggingManager.WriteLogLocal("Load  number of connected phones per current month");

            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiResponse<long>>(
                Endpoints.SalesPointConnectedPhones(_settingsManager.GlobalSettings.CompanyId, _settingsManager.LocalSettings.CurrentUser.SalesPointId),
                    null, authToken);

            if (response.Successful)
            {
                return response.ServerResponse.Data;
            }
            else
            {
                throw new OfflineException("GetNumberOfConnectedPhonesPerCurrentMonthAsync (Server responce Exception): " + response.ErrorMessage);
            }
        }

        /// <summary>
        /// The awaited delay makes the rest of the method run after an asynchronous hop instead of
        /// inside the caller's call. The screenshot's whole folder is cleared here in finally, and
        /// also inside SendErrorScereenshot. Upload exceptions still reach the caller.
        /// </summary>
        public async Task SendErrorScereenshotAsync(string reportId, string screenshotPath)
        {
            await Task.Delay(1).ConfigureAwait(false);

            try
            {
                SendErrorScereenshot(reportId, screenshotPath);
            }
            finally
            {
                _localDriveManager.ClearFolder(Path.GetDirectoryName(screenshotPath), true);
            }
        }

        /// <summary>
        /// Probes the network and throws OfflineException when offline. It blocks on the token and
        /// uploads the PNG synchronously as the "file" form field. The entire folder containing the
        /// screenshot is cleared whether or not the upload succeeds.
        /// </summary>
        public void SendErrorScereenshot(string reportId, string screenshotPath)
        {
            try
            {
                this.CheckOnline();
                this.ThrowIfOffline();
                userCredentials.ThrowIfExpired();
                string authToken = userCredentials.GetAccessTokenAsync().Result;

                HttpHelper.UploadFile(Endpoints.StatisticErrorScreenShot(reportId),
                                                        screenshotPath,
                                                        "file",
                                                        "image/png",
                                                        new NameValueCollection(),
                                                        authToken,
                                                        _loggingManager);
            }
            finally
            {
                _localDriveManager.ClearFolder(Path.GetDirectoryName(screenshotPath), true);
            }
        }

        /// <summary>
        /// Needs no login. It returns true only when the HTTP request succeeded and the API
        /// response also reports success. Server unavailability becomes false.
        /// </summary>
        public async Task<bool> RecoverPasswordAsync(string email)
        {
            WebRequestResult<ApiResponse<string>> result = null;

            try
            {
                result = await HttpHelper.GetAsync<ApiResponse<string>>(Endpoints.UsersRecoverEmail(email), null, null);
            }
            catch (ServerUnavailableException ex)
            {
                result = new WebRequestResult<ApiResponse<string>>();
                result.ErrorMessage = "ServerInnerException: " + ex.Message;
            }

            return result.Successful && result.ServerResponse.Successful;
        }

        /// <summary>
        /// Defaults to true. It returns false only when the first attribute returned has the exact
        /// value "false". Any error is logged and gives true, including an expired token, an
        /// unsuccessful response, or an empty list (where First throws).
        /// </summary>
        public async Task<bool> GetIsNeedToChangePasswordAsync()
        {
            try
            {
                userCredentials.ThrowIfExpired();
                var authToken = await userCredentials.GetAccessTokenAsync();


                var result = await HttpHelper
                    .GetAsync<ApiEnumerableResponse<List<CompanyAttribute>>>(Endpoints.CompanyAttributeById("4058"), null, authToken);

                result.ThrowIfNotSuccessful();
                result.ServerResponse.ThrowIfNotSuccessful();


                if (result.ServerResponse.Data != null)
                {
                    var answer = result.ServerResponse.Data.First();

                    if (answer.value.Equals("false"))
                        return false;
                }
            }
            catch (Exception e)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(GetIsNeedToChangePasswordAsync)), true);
            }

            return true;
        }

        /// <summary>
        /// Builds a script that stores the access token, refresh token and language in
        /// localStorage. The language is the first two letters of the current culture name, so
        /// "en-US" gives "en". A culture name shorter than two characters makes Substring throw,
        /// and the method then logs and returns an empty string.
        /// </summary>
        public async Task<string> GetChatScriptAsync()
        {
            try
            {
                userCredentials.ThrowIfExpired();
                var accessToken = await userCredentials.GetAccessTokenAsync();
                var refreshToken = userCredentials.GetRefreshToken();

                var culture = CrossLocalization.Current.CurrentCulture.Name.Substring(0, 2);

                return $"localStorage.accessToken = '{accessToken}'; "
                    + $"localStorage.refreshToken = '{refreshToken}'; "
                    + $"localStorage.userLang = '{culture}'; ";
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "GetChatScriptAsync"), true);

                return String.Empty;
            }
        }

        /// <summary>
        /// The log path is read before the asynchronous hop. It then probes, requires the online
        /// state and credentials, and uploads the log as text. Returns true when the upload call
        /// returns, and false, after logging, on any exception.
        /// </summary>
        public async Task<bool> SendLogsToTicketAsync(string ticketId)
        {
            var filePath = _loggingManager.GetCurrentLogFilePath();

            await Task.Delay(1).ConfigureAwait(false);

            try
            {
                this.CheckOnline();
                this.ThrowIfOffline();
                userCredentials.ThrowIfExpired();
                string authToken = userCredentials.GetAccessTokenAsync().Result;

                HttpHelper.UploadFile(Endpoints.SupportTicketMessages(ticketId),
                                                        filePath,
                                                        "file",
                                                        "text/plain",
                                                        new NameValueCollection(),
                                                        authToken,
                                                        _loggingManager);
                return true;
            }
            catch (Exception ex)
            {
                var wrappedException = new ExceptionDetails(
                    ex,
                    new Dictionary<string, object>
                    {
                        { " Error uploading log file with ticketId", ticketId },
                        { "File path", filePath }
                    });
                _loggingManager?.WriteLocal(wrappedException, true);
                return false;
            }
        }

        /// <summary>
        /// Uses the user's only operator id when there is exactly one. Otherwise it uses the
        /// company id converted with ToLongOrZero and passes the multi-backend flag on to the URLs.
        /// Exactly one player folder is required; any other count, including zero, throws and the
        /// method returns null. Each medium is downloaded in turn, and only media that end up on
        /// disk are returned and saved in a background task.
        /// </summary>
        public async Task<List<MediaFileRecord>> GetAndDownloadPlayerMediaAsync()
        {
            try
            {
                var user = _settingsManager.LocalSettings.CurrentUser;
                // Also used to choose the URL format in every player request made below.
                var noMultiBackends = user.OperatorIds.Length == 1;
                var operatorId = noMultiBackends ? user.OperatorIds[0] : StringExtensions.ToLongOrZero(_settingsManager.GlobalSettings.CompanyId);

                var playerFolders = await FetchPlayerFoldersAsync(operatorId, StringExtensions.ToLongOrZero(user.SalesPointId), noMultiBackends);

                if (playerFolders.Count != 1)
                {
                    throw new Exception($"More than one player folder");
                }

                var playerMedia = await FetchPlayerMediaAsync(operatorId, playerFolders[0].Id, noMultiBackends);

                var playerMediaList = new List<MediaFileRecord>();

                foreach (var media in playerMedia)
                {
                    var folder = await DownloadPlayerMediaAsync(media, noMultiBackends);
                    if (!string.IsNullOrEmpty(folder))
                    {
                        MediaFileRecord player = new MediaFileRecord(media.Id, media.Name, media.FolderId, folder);

                        playerMediaList.Add(player);
                    }
                }

                new Task(() => _localDriveManager.SavePlayerMediaInfo(playerMediaList)).Start();

                return playerMediaList;
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, null, "GetAndDownloadPlayerMediaAsync"), true);

                return null;
            }
        }

        /// <summary>
        /// Saves each medium as "&lt;Id&gt;-&lt;Name&gt;" in the player folder, so id 12 named
        /// "intro.mp4" becomes "12-intro.mp4". The medium counts as present when the fingerprint
        /// has a size or the file exists; the existence check covers files already on disk, which
        /// return a zero-size fingerprint. Otherwise the result is an empty string.
        /// </summary>
        private async Task<string> DownloadPlayerMediaAsync(PlayerMediaApiModel media, bool noMultiBackends)
        {
            try
            {
                userCredentials.ThrowIfExpired();

                var targetPath = Path.Combine(AppPaths.PlayerFolder, $"{media.Id}-{media.Name}");

                var fileDownloadResult = await DownloadFileFromServerAsync(Settings.CloudPlayerMediaUrl(media, noMultiBackends), targetPath, CancellationToken.None);

                if (fileDownloadResult.Size > 0 || File.Exists(targetPath))
                {
                    return targetPath;
                }
            }
            catch (Exception ex)
            {
                _loggingManager.WriteLocal(new ExceptionDetails(ex, new Dictionary<string, object>() { { "MediaId", media.Id }, { "MediaName", media.Name } }, "DownloadPlayerMediaAsync"), true);
            }

            return string.Empty;
        }

        /// <summary>
        /// Lists the player folders for the operator and sales point. A failed response throws
        /// OperationException, which GetAndDownloadPlayerMediaAsync catches and logs.
        /// </summary>
        private async Task<List<PlayerFolderApiModel>> FetchPlayerFoldersAsync(long operatorId, long salesPointId, bool noMultiBackends)
        {
            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiEnumerableResponse<List<PlayerFolderApiModel>>>(
                Endpoints.PlayerFolderFilter(operatorId.ToString(), salesPointId.ToString(), noMultiBackends),
                    null, authToken);

            if (response.Successful)
            {
                return response.ServerResponse.Data;
            }
            else
            {
                throw new OperationException($"Player folders fetch result error: {response.ErrorMessage}");
            }
        }

        /// <summary>
        /// Lists the media in one folder. A failed response throws OperationException, which the
        /// caller catches.
        /// </summary>
        private async Task<List<PlayerMediaApiModel>> FetchPlayerMediaAsync(long operatorId, long folderId, bool noMultiBackends)
        {
            userCredentials.ThrowIfExpired();
            var authToken = await userCredentials.GetAccessTokenAsync();

            var response = await HttpHelper.GetAsync<ApiEnumerableResponse<List<PlayerMediaApiModel>>>(
                Endpoints.PlayerMediaFilter(operatorId.ToString(), folderId.ToString(), noMultiBackends),
                    null, authToken);

            if (response.Successful)
            {
                return response.ServerResponse.Data;
            }
            else
            {
                throw new OperationException($"Player media fetch result error: {response.ErrorMessage}");
            }
        }

        /// <summary>
        /// Returns whether the server accepted one stats record. Any exception is logged under a
        /// fixed key with a null value and gives false.
        /// </summary>
        public async Task<bool> SendPlayerStatsAsync(PlayerStatsApiModel playerStatsApiModel)
        {
            try
            {
                userCredentials.ThrowIfExpired();
                var authToken = await userCredentials.GetAccessTokenAsync();

                var result =
                    await HttpHelper.PostAsync<ApiResponse<string>>(Endpoints.PlayerStatsBase,
                        CancellationToken.None,
                        playerStatsApiModel,
                        null,
                        authToken);

                return result.Successful;
            }
            catch (Exception ex)
            {
                var wrappedException = new ExceptionDetails(
                    ex,
                    new Dictionary<string, object>
                    {
                        { $"Saving player stats error", null }
                    });
                _loggingManager?.WriteLocal(wrappedException, true);
            }

            return false;
        }

        /// <summary>
        /// Same flow as SendPlayerStatsAsync, but posts the whole list to the batch endpoint in a
        /// single request.
        /// </summary>
        public async Task<bool> SendPlayerStatsBatchAsync(List<PlayerStatsApiModel> playerStats)
        {
            try
            {
                userCredentials.ThrowIfExpired();
                var authToken = await userCredentials.GetAccessTokenAsync();

                var result =
                    await HttpHelper.PostAsync<ApiResponse<string>>(Endpoints.PlayerStatsBatch,
                        CancellationToken.None,
                        playerStats,
                        null,
                        authToken);

                return result.Successful;
            }
            catch (Exception ex)
            {
                var wrappedException = new ExceptionDetails(
                    ex,
                    new Dictionary<string, object>
                    {
                        { $"Saving player stats batch error", null }
                    });
                _loggingManager?.WriteLocal(wrappedException, true);
            }

            return false;
        }
        #endregion
    }
}
