/*
 * Keeps settings, auth tokens, API lists, caches and download records on local disk, and cleans
 * temp and content folders. Stored objects go through SerializeCode, which writes BSON and returns
 * it as Base64 text, and come back through DeserializeCode, whose onlyLists flag must be true for
 * a list root. Whole-object stores are rewritten with one WriteAllText. The analytics, transfer,
 * event and player-stat caches instead keep one encoded record per line, each store behind its own
 * lock object. Reads mostly turn failures into logged null, empty or default results, while the
 * line-cache writers loop on a modal OK/Cancel prompt.
 */
namespace App
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;


    using Newtonsoft.Json;
    using Newtonsoft.Json.Bson;

    using PackageAssistant.Api.Models;
    using PackageAssistant.Data;
    using PackageAssistant.DI;
    using PackageAssistant.DI.Interfaces;
    using PackageAssistant.ViewModels.Controls;

    public partial class LocalDriveManager : ILocalDriveManager
    {
        /// <summary>
        /// Receives every failure this class reports; each WriteLocal call here passes true and
        /// LoggingEventType.LocalLogFilesManager along with an ExceptionDetails naming the method.
        /// </summary>
        readonly ILoggingManager _mLoggingManager;

        #region ThreadLockObjects

        /// <summary>
        /// Guards AnalyticsItemsStoreFile; every read, append, delete and rewrite of that file on
        /// this instance takes it, so lines from concurrent calls don't interleave.
        /// </summary>
        private object _objLockAnalytics = new object();
        /// <summary>
        /// Guards TransferAnalyticsItemsStoreFile in the same way, so transfer records and plain
        /// analytics records never wait on each other.
        /// </summary>
        private object _objLockAnalyticsTransfer = new object();
        /// <summary>
        /// Guards EventsStoreFile for LoadEventsCache, AddToEventsCache and SaveEventsCache.
        /// </summary>
        private object _objLockEvents = new object();
        /// <summary>
        /// Guards the update info file, so SaveClientUpdateInfo's truncate-and-write on this
        /// instance can't overlap LoadClientUpdateInfo's read.
        /// </summary>
        private object _objLockClientUpdate = new object();
        /// <summary>
        /// Guards PlayerStatsStoreFile for saving, loading and deleting player stats.
        /// </summary>
        private object _objLockPlayerStat = new object();
        /// <summary>
        /// Guards the APK download-record file; SaveApkFileDownloadInfo holds it across its load
        /// and save calls, which take it again because Monitor locks re-enter on the same thread.
        /// </summary>
        private object _objLockDownloadInfo = new object();

        #endregion ThreadLockObjects

        /// <summary>
        /// The logging manager is the only injected dependency; all paths come from the static
        /// AppPaths and AppConfig.
        /// </summary>
        public LocalDriveManager(ILoggingManager loggingManager)
        {
            _mLoggingManager = loggingManager;
        }

        #region Helpers

        /// <summary>
        /// Copies one file with asynchronous, sequential-scan streams. FileMode.CreateNew makes it
        /// throw IOException if the destination already exists, so callers check first, as
        /// MoveAllFilesAsync does. Cancellation comes out of CopyToAsync as
        /// OperationCanceledException and propagates to the caller.
        /// </summary>
        async Task CopyFileAsync(string sourcePath, string destinationPath, CancellationToken cancellationToken)
        {
            var options = FileOptions.Asynchronous | FileOptions.SequentialScan;
            // The same size sets both FileStream buffers and the chunk that CopyToAsync reads and
            // writes per step.
            var bufferSize = 2 << 20; //2 MB

            // The source allows other readers (FileShare.Read). The destination is opened with
            // FileShare.None, so no other handle can open it while it is being written.
            using (var sourceStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, options))
            using (var destinationStream = new FileStream(destinationPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, bufferSize, options))
                await sourceStream.CopyToAsync(destinationStream,bufferSize,cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the TokenResponse saved by SaveTokenResponse. It returns null when the file is
        /// missing, can't be read, is empty, fails to decode or decodes without a refresh token, so
        /// a non-null result always has a non-empty RefreshToken.
        /// </summary>
        public async Task<TokenResponse> ReadTokenResponseAsync()
        {
            // Task.Delay(1) doesn't complete synchronously, and with ConfigureAwait(false) the
            // code after it resumes on a thread-pool thread, so the blocking File.Exists and
            // ReadAllText below don't run on the caller's context.
            await Task.Delay(1).ConfigureAwait(false);

            var path = Path.Combine(AppPaths.AuthFolder, AppPaths.AuthFileName);
            var isFileExists = File.Exists(path);
            if (!isFileExists)
                return null;

            var json = string.Empty;
            try
            {
                // The file holds Base64 text, not JSON. ReadAllText detects and strips the byte
                // order mark that the UTF-8 write in SaveTokenResponse adds, which keeps the
                // Base64 decode in DeserializeCode from failing.
                json = File.ReadAllText(path);
            }
            catch (Exception e)
            {
                var loggingData = new ExceptionDetails(e, new Dictionary<string, object>
                {
                    {"Local Drive Manager Message:", "Can't read tokenResponse local !!!"},
                    {"json", json}
                },
                    nameof(ReadTokenResponseAsync));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                return null;
            }
            if (string.IsNullOrEmpty(json))
                return null;
            // false because the root is a single TokenResponse object, not a list.
            var tokenResponse = DeserializeCode<TokenResponse>(json, false);
            // A token without a refresh token is treated as no saved token at all.
            if (tokenResponse == null || string.IsNullOrEmpty(tokenResponse.RefreshToken))
                return null;
            return tokenResponse;
        }
        /// <summary>
        /// Encodes an object for disk. JsonSerializer writes it as BSON into a MemoryStream and the
        /// bytes come back as Base64, which has no line breaks, so each result fits on one line of
        /// the line-based caches. A list root is written as a BSON document keyed by index, which
        /// is why DeserializeCode needs ReadRootValueAsArray for lists. Any exception is logged and
        /// gives string.Empty; the whole-file savers check for that, while the cache appenders
        /// write it as a blank line, which the loaders skip.
        /// </summary>
        private string SerializeCode<T>(T dataList) where T : class
        {
            try
            {
                Convert.ToBase64String(new ASCIIEncoding().GetBytes(JsonConvert.SerializeObject(dataList)));
                MemoryStream ms = new MemoryStream();
                // Disposing the writer flushes the BSON into ms; MemoryStream.ToArray still works
                // after the writer has closed the stream.
                using (BsonWriter writer = new BsonWriter(ms))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, dataList);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SerializeCode)), true, LoggingEventType.LocalLogFilesManager);
                return string.Empty;
            }
        }
        /// <summary>
        /// Plain JSON variant with the same log-and-return-empty handling. Its output is not
        /// readable by DeserializeCode, which expects Base64 BSON.
        /// </summary>
        private string Serialize<T>(T dataList) where T : class
        {
            try
            {
                return JsonConvert.SerializeObject(dataList);
            }
            catch (Exception e)
            {
                _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(Serialize)), true, LoggingEventType.LocalLogFilesManager);
                return string.Empty;
            }
        }
        /// <summary>
        /// Generic whole-file save used by the download-record, offer and media stores. It encodes
        /// with SerializeCode, makes sure directoryPath exists and overwrites fileName in one
        /// WriteAllText. A default OperationStatus means success. A failed encode or folder
        /// creation returns the combined message without trying the write, and a write exception
        /// returns its message.
        /// </summary>
        public OperationStatus SaveObjectToFile<T>(string directoryPath, string fileName, T dataList) where T : class
        {
            var content = this.SerializeCode(dataList);
            // && short-circuits, so the folder is only created once encoding has succeeded.
            if (!string.IsNullOrEmpty(content) && this.EnsureFolderExists(directoryPath))
            {
                try
                {
                    File.WriteAllText(Path.Combine(directoryPath, fileName), content, System.Text.Encoding.UTF8);
                    return new OperationStatus();
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, "SaveTo"), true, LoggingEventType.LocalLogFilesManager);
                    return new OperationStatus(e.Message);
                }
            }
            return new OperationStatus("Can't create " + directoryPath + " Folder! Or Serialize dataList!");
        }
        /// <summary>
        /// Counterpart of SaveObjectToFile; it never returns null. A missing, unreadable, empty or
        /// undecodable file yields a fresh new T(), for example an empty list for
        /// List&lt;MarketingOffer&gt;. onlyLists must be true exactly when T was saved as a list.
        /// </summary>
        public T LoadObjectFromFile<T>(string directoryPath, string fileName, bool onlyLists) where T : class, new()
        {
            var result = new T();
            var filePath = Path.Combine(directoryPath, fileName);
            var isFileExist = File.Exists(filePath);
            if (!isFileExist)
                return result;
            var json = string.Empty;
            try
            {
                // A read error is logged and leaves json empty, which falls through to the default
                // result.
                json = File.ReadAllText(filePath, System.Text.Encoding.UTF8);
            }
            catch (Exception e)
            {
                _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, "LoadData"), true, LoggingEventType.LocalLogFilesManager);
            }
            if (!string.IsNullOrEmpty(json))
            {
                var tempResult = DeserializeCode<T>(json, onlyLists);
                if (tempResult != null)
                    result = tempResult;
            }

            return result;
        }
        /// <summary>
        /// Sweeps the system temp path for working folders made by GetWorkTempFolder with RootTemp.
        /// It returns false only when enumerating the temp directory throws; that exception is
        /// swallowed without logging.
        /// </summary>
        private bool ClearTemporaryFolders()
        {
            try
            {
                var tempDirectory = new DirectoryInfo(AppConfig.SystemTempPath);
                if (tempDirectory.Exists)
                {
                    // For each directory matching "*" + TempSuffix + ".*", ClearFolder deletes the
                    // whole tree. ClearFolder logs its own failures, and its result is ignored, so
                    // they don't change this method's result.
                    foreach (var directory in tempDirectory.GetDirectories("*" + AppConfig.TempSuffix + ".*"))
                    {
                        ClearFolder(directory.FullName, true);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Interface methods
        /// <summary>
        /// Returns true when the folder exists after the call, whether it was already there or was
        /// just created. Null or empty paths skip creation and reach the final Directory.Exists,
        /// which returns false for them. Creation exceptions, such as invalid characters or missing
        /// rights, are logged, and the final check still decides the result.
        /// </summary>
        public bool EnsureFolderExists(string path)
        {
            try
            {
                if(!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                {
                    var directoryInfo = Directory.CreateDirectory(path);
                    return directoryInfo.Exists;
                }
            }
            catch (Exception ex)
            {
                var loggingData = new ExceptionDetails(ex, null, nameof(EnsureFolderExists));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
            }
            // Also the path for an already existing folder: the create branch is skipped and this
            // check returns true.
            return Directory.Exists(path);
        }
        /// <summary>
        /// True only for an existing file. A directory at the path gives false because
        /// FileInfo.Exists is false for directories. A malformed path that makes FileInfo throw is
        /// logged and gives false.
        /// </summary>
        public bool CheckFileExists(string path)
        {
            try
            {
                if(string.IsNullOrEmpty(path))
                    return false;
                var fileInfo = new FileInfo(path);
                return fileInfo.Exists;
            }
            catch (Exception ex)
            {
                var loggingData = new ExceptionDetails(ex, new Dictionary<string, object> { { "ERROR Check File by path: ", path } }, nameof(CheckFileExists));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
            }
            return false;
        }
        /// <summary>
        /// A file counts as present only when it exists and its length equals expectedFileSize in
        /// bytes. For example, expecting 1,048,576 bytes when the file has 1,000,000 gives false.
        /// With deleteIfNot the mismatching file is deleted; when no file exists, FileInfo.Delete
        /// does nothing.
        /// </summary>
        public bool CheckFileExists(string path, long expectedFileSize, bool deleteIfNot = false)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                    return false;
                var fileInfo = new FileInfo(path);
                var isExists = fileInfo.Exists && fileInfo.Length == expectedFileSize;
                if (!isExists && deleteIfNot)
                {
                    // A failed delete, for example on a locked file, is caught and logged below,
                    // and the result is false, the same as for the mismatch itself.
                    fileInfo.Delete();
                }
                return isExists;
            }
            catch (Exception ex)
            {
                var loggingData = new ExceptionDetails(ex, new Dictionary<string, object> { { "ERROR Check File by path: ", path } }, nameof(CheckFileExists));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
            }
            return false;
        }
        /// <summary>
        /// Deletes the folder itself, not just its contents. The result reports whether the folder
        /// is gone afterwards, so a folder that never existed gives true. With recursive false, a
        /// non-empty folder makes Directory.Delete throw; that is logged and the result is false. A
        /// partly deleted tree that threw also gives false.
        /// </summary>
        public bool ClearFolder(string folder, bool recursive = true)
        {
            try
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, recursive);
                }
            }
            catch (Exception ex)
            {
                var loggingData = new ExceptionDetails(ex, null, nameof(ClearFolder));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
            }
            return !Directory.Exists(folder);
        }
        /// <summary>
        /// Writes the token to the auth file in SerializeCode's Base64 BSON form, the form
        /// ReadTokenResponseAsync decodes. It returns false without writing when the auth folder
        /// can't be created or encoding fails, and logs and returns false when the write throws.
        /// Otherwise the previous file is overwritten.
        /// </summary>
        public bool SaveTokenResponse(TokenResponse tokenResponse)
        {
            if (!EnsureFolderExists(AppPaths.AuthFolder))
                return false;

            var filePath = Path.Combine(AppPaths.AuthFolder, AppPaths.AuthFileName);
            var json = SerializeCode(tokenResponse);
            if (string.IsNullOrEmpty(json))
                return false;

            try
            {
                File.WriteAllText(filePath, json, System.Text.Encoding.UTF8);
                return true;
            }
            catch (Exception e)
            {
                var loggingData = new ExceptionDetails(e, new Dictionary<string, object>
                {
                    {"Local Drive Manager Message:", "Can't save tokenResponse local !!!"}
                },
                    nameof(SaveTokenResponse));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                return false;
            }
        }
        /// <summary>
        /// Moves every file under fromPath, subfolders included, into the single flat folder toPath
        /// by copy-then-delete; the subfolders themselves stay behind. Files keep only their name,
        /// so a name that already exists in toPath is skipped and its file stays in fromPath. This
        /// includes a same-named file moved a moment earlier from another subfolder. Any exception,
        /// cancellation included, ends the loop, is logged and is passed to SetLastError instead of
        /// being thrown.
        /// </summary>
        public async Task MoveAllFilesAsync(string fromPath, string toPath, CancellationToken cancellationToken, RetryCounter statusInfo = null)
        {
            try
            {
                // The return value isn't used; the Directory.Exists check below decides. toPath is
                // created even when fromPath turns out not to exist.
                this.EnsureFolderExists(toPath);

                var epfGroupDir = new DirectoryInfo(fromPath);
                if (!epfGroupDir.Exists)
                    return;

                if (!Directory.Exists(toPath))
                {
                    statusInfo?.SetLastError("Can't create 'to directory' !");
                    return;
                }

                // A snapshot taken now: files added to fromPath later are not moved.
                var fileInfos = epfGroupDir.GetFiles("*.*", SearchOption.AllDirectories);
                // SetTotal gets every file found, but IncrementCurrent runs only for files
                // actually copied. With 10 files of which 3 names clash, the count ends at 7 of
                // 10.
                statusInfo?.SetTotal(fileInfos.Length);
                foreach (var fileInfo in fileInfos)
                {
                    var toTempFilePath = Path.Combine(toPath, fileInfo.Name);
                    // ReSharper disable once InvertIf
                    if (!File.Exists(toTempFilePath))
                    {
                        // If a same-named file appears between the File.Exists check and this
                        // call, CreateNew makes CopyFileAsync throw, and the outer catch ends the
                        // whole move.
                        await this.CopyFileAsync(fileInfo.FullName, toTempFilePath, cancellationToken);
                        try
                        {
                            // A failed delete is swallowed: the file is then in both folders but
                            // still counted as moved.
                            fileInfo.Delete();
                        }
                        catch{ }
                        statusInfo?.IncrementCurrent();
                    }
                }
            }
            catch (Exception ex)
            {
                var loggingData = new ExceptionDetails(ex, new Dictionary<string, object>
                {
                    {"Local Drive Manager Message:", "Move folder from folder Error !!!"}
                },
                nameof(MoveAllFilesAsync));
                _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                statusInfo?.SetLastError(ex.Message);
            }
        }

        #region Analytics
        /// <summary>
        /// Reads the analytics cache as one Base64 record per line. Blank lines and lines that fail
        /// to decode are skipped (DeserializeCode logs and returns null), so one bad line loses
        /// only its own record. A missing file gives an empty list. An I/O error mid-read keeps the
        /// records read so far and logs the last line read.
        /// </summary>
        public List<AnalyticsItemApiModel> LoadAnalyticItemsCache()
        {
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.AnalyticsItemsStoreFile));
            var result = new List<AnalyticsItemApiModel>();
            var json = string.Empty;
            if (fi.Exists)
            {
                try
                {
                    // The lock orders this read against appends and rewrites on this instance.
                    // FileShare.ReadWrite keeps this open from being refused merely because
                    // another handle is writing the file.
                    lock (_objLockAnalytics)
                    {
                        using (var fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var sr = new StreamReader(fs))
                        {
                            while (!sr.EndOfStream)
                            {
                                json = sr.ReadLine();

                                if (!string.IsNullOrEmpty(json))
                                {
                                    var anItem = this.DeserializeCode<AnalyticsItemApiModel>(json, false);
                                    if(anItem != null)
                                        result.Add(anItem);
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    var additionMessage = new Dictionary<string, object>
                    {
                        {"Loading of analytic item cache has been failed. Json: ", json }
                    };

                    var loggingData = new ExceptionDetails(e, additionMessage, nameof(LoadAnalyticItemsCache));
                    _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                }
            }

            return result;
        }
        /// <summary>
        /// Appends one encoded record as a new line, creating the file on first use. Any failure
        /// shows a modal OK/Cancel box and loops: OK retries the same write and Cancel drops the
        /// record. The calling thread waits until one of these happens, and every failed attempt is
        /// logged.
        /// </summary>
        public void AddToAnalyticsItemsCache(AnalyticsItemApiModel currentAnalyticsItem)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);

            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.AnalyticsItemsStoreFile));
            var json = string.Empty;
            bool isSave = false;
            // Checked once before looping, so append or create is chosen up front and kept for
            // every retry.
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalytics)
                        {
                            // FileInfo.Open without a share argument opens the file unshared, so
                            // another open handle, such as a reader in another process, makes this
                            // throw and brings up the prompt.
                            using (var fs = fi.Open(FileMode.Append, FileAccess.Write))
                            using (var sw = new StreamWriter(fs))
                            {
                                // Encoding happens under the lock. A failed encode gives an empty
                                // string and so a blank line, which LoadAnalyticItemsCache skips.
                                json = SerializeCode(currentAnalyticsItem);
                                sw.WriteLine(json);
                            }

                            isSave = true;
                        }

                    }
                    catch (Exception e)
                    {
                        // Cancel sets isSave and ends the loop without storing; OK leaves it
                        // false, so the next pass retries the whole open and write.
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                        _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(AddToAnalyticsItemsCache)), true, LoggingEventType.LocalLogFilesManager);
                    }
                }
            }
            else
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalytics)
                        {
                            // Create is used only when the file was absent at the check above; on
                            // a retry it truncates whatever a failed attempt left.
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(currentAnalyticsItem);
                                sw.WriteLine(json);
                            }

                            isSave = true;
                        }

                    }
                    catch (Exception e)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                        _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(AddToAnalyticsItemsCache)), true, LoggingEventType.LocalLogFilesManager);
                    }
                }

            }
        }
        /// <summary>
        /// Replaces the whole analytics cache with the given list. It first deletes the file, then,
        /// if the list has items, writes one encoded line per item into a new file, so an empty
        /// list leaves no file, which LoadAnalyticItemsCache reads as an empty list. The list must
        /// not be null, since Count is read outside any try. Both phases retry through the
        /// OK/Cancel prompt, and their exceptions are not logged.
        /// </summary>
        public void SaveAnalyticItemsCache(List<AnalyticsItemApiModel> analyticsItemsStore)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.AnalyticsItemsStoreFile));
            var json = string.Empty;
            bool isSave = false;
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalytics)
                        {
                            // Deleting first means that if the user cancels the rewrite, no cache
                            // file remains rather than the old contents.
                            fi.Delete();
                            isSave = true;
                        }
                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact with developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }

            if (analyticsItemsStore.Count > 0)
            {
                // The delete phase may have set the flag. Resetting it makes the write loop run
                // even when the user cancelled the delete; in that case Create below truncates the
                // old file instead. If the file never existed, the flag is still false.
                if (isSave)
                    isSave = false;

                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalytics)
                        {
                            // Create truncates, so a retry after a partial write starts the file
                            // over instead of duplicating lines.
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                foreach (AnalyticsItemApiModel ai in analyticsItemsStore)
                                {
                                    json = SerializeCode(ai);
                                    sw.WriteLine(json);
                                }
                                isSave = true;
                            }
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }

        }
        /// <summary>
        /// Same line-per-record read as LoadAnalyticItemsCache, for the transfer analytics file and
        /// under its own lock. Undecodable lines are skipped, and a mid-read I/O error returns the
        /// records read so far and logs the last line.
        /// </summary>
        public List<TransferAnalyticsItemApiModel> LoadTransferAnalyticItemsCache()
        {
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.TransferAnalyticsItemsStoreFile));
            var result = new List<TransferAnalyticsItemApiModel>();
            var json = string.Empty;
            if (fi.Exists)
            {
                try
                {
                    lock (_objLockAnalyticsTransfer)
                    {
                        using (var fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var sr = new StreamReader(fs))
                        {
                            while (!sr.EndOfStream)
                            {
                                json = sr.ReadLine();

                                if (!string.IsNullOrEmpty(json))
                                {
                                    var anItem = this.DeserializeCode<TransferAnalyticsItemApiModel>(json, false);
                                    if (anItem != null)
                                        result.Add(anItem);
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    var additionMessage = new Dictionary<string, object>
                    {
                        {"Loading of transfer analytic item cache has been failed. Json: ", json }
                    };

                    var loggingData = new ExceptionDetails(e, additionMessage, nameof(LoadTransferAnalyticItemsCache));
                    _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                }
            }

            return result;
        }
        /// <summary>
        /// Appends one encoded transfer record per call, creating the file if absent, with the same
        /// OK/Cancel retry loop as AddToAnalyticsItemsCache. Failed attempts are not logged here,
        /// only shown to the user.
        /// </summary>
        public void AddToTransferAnalyticsItemsCache(TransferAnalyticsItemApiModel currentAnalyticsItem)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);

            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.TransferAnalyticsItemsStoreFile));
            var json = string.Empty;
            bool isSave = false;
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalyticsTransfer)
                        {
                            // Opened unshared in append mode, so a concurrent reader's handle
                            // makes this attempt throw and prompt.
                            using (var fs = fi.Open(FileMode.Append, FileAccess.Write))
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(currentAnalyticsItem);
                                sw.WriteLine(json);
                            }

                            isSave = true;
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }
            else
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalyticsTransfer)
                        {
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(currentAnalyticsItem);
                                sw.WriteLine(json);
                            }

                            isSave = true;
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }

            }
        }
        /// <summary>
        /// Rewrites the transfer cache from the list: delete first, then write one line per item if
        /// the list is non-empty. An empty list leaves no file. The list must not be null, because
        /// Count is read outside any try.
        /// </summary>
        public void SaveTransferAnalyticItemsCache(List<TransferAnalyticsItemApiModel> analyticsItemsStore)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.TransferAnalyticsItemsStoreFile));
            var json = string.Empty;
            bool isSave = false;
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalyticsTransfer)
                        {
                            fi.Delete();
                            isSave = true;
                        }
                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact with developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }

            if (analyticsItemsStore.Count > 0)
            {
                // Reset so the write phase runs even if the delete phase was cancelled or
                // succeeded; Create truncates in either case.
                if (isSave)
                    isSave = false;

                while (!isSave)
                {
                    try
                    {
                        lock (_objLockAnalyticsTransfer)
                        {
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                foreach (TransferAnalyticsItemApiModel ai in analyticsItemsStore)
                                {
                                    json = SerializeCode(ai);
                                    sw.WriteLine(json);
                                }
                                isSave = true;
                            }
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }

        }
        #endregion

        #region Events
        /// <summary>
        /// Reads the events cache line by line under the events lock. A missing file, blank lines
        /// and undecodable lines give no events, and a mid-read failure returns the events read so
        /// far after logging the last line.
        /// </summary>
        public List<EventItemApiModel> LoadEventsCache()
        {
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.EventsStoreFile));
            var result = new List<EventItemApiModel>();
            var json = string.Empty;
            if (fi.Exists)
            {
                try
                {
                    lock (_objLockEvents)
                    {
                        using (var fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var sr = new StreamReader(fs))
                        {
                            while (!sr.EndOfStream)
                            {
                                json = sr.ReadLine();

                                if (!string.IsNullOrEmpty(json))
                                {
                                    var ev = this.DeserializeCode<EventItemApiModel>(json, false);
                                    // An event is kept only if it decodes and
                                    // SuccessfullyDecoded() also returns true; the rest are
                                    // dropped without a log entry from this method.
                                    if (ev != null && ev.SuccessfullyDecoded())
                                        result.Add(ev);
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    var additionMessage = new Dictionary<string, object>
                    {
                        {"Loading of events cache has been failed. Json: ", json }
                    };

                    var loggingData = new ExceptionDetails(e, additionMessage, nameof(LoadEventsCache));
                    _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                }
            }

            return result;
        }
        /// <summary>
        /// Appends one encoded event per call, or creates the file with it, retrying through the
        /// OK/Cancel prompt until the write works or the user cancels, in which case the event is
        /// lost.
        /// </summary>
        public void AddToEventsCache(EventItemApiModel currentEvent)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);

            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.EventsStoreFile));
            var json = string.Empty;
            bool isSave = false;
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (this._objLockEvents)
                        {
                            using (var fs = fi.Open(FileMode.Append, FileAccess.Write))
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(currentEvent);
                                sw.WriteLine(json);
                            }

                            isSave = true;
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }
            else
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockEvents)
                        {
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(currentEvent);
                                sw.WriteLine(json);
                            }

                            isSave = true;
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }

            }
        }
        /// <summary>
        /// Replaces the events file with eventsStore: delete, then one line per event when the list
        /// is non-empty. Both phases block on the prompt until success or Cancel. eventsStore must
        /// not be null.
        /// </summary>
        public void SaveEventsCache(List<EventItemApiModel> eventsStore)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.EventsStoreFile));
            var json = string.Empty;
            bool isSave = false;
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (_objLockEvents)
                        {
                            fi.Delete();
                            isSave = true;
                        }
                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact with developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }

            if (eventsStore.Count > 0)
            {
                // Reset so the write loop always runs after the delete phase, whatever ended it.
                if (isSave)
                    isSave = false;

                while (!isSave)
                {
                    try
                    {
                        lock (_objLockEvents)
                        {
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                foreach (EventItemApiModel ai in eventsStore)
                                {
                                    json = SerializeCode(ai);
                                    sw.WriteLine(json);
                                }
                                isSave = true;
                            }
                        }

                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't save analytics local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                    }
                }
            }
        }
        #endregion

        #region Temp working folders
        /// <summary>
        /// Creates and returns a new, uniquely named working folder. The base is the system temp
        /// path for RootTemp and the app temp folder for Local and any other value. A random
        /// non-negative number plus TempSuffix names the folder: if Next() returns 1234567 the
        /// result is the base joined with "1234567" + TempSuffix. Names already on disk are drawn
        /// again.
        /// </summary>
        public string GetWorkTempFolder(PackageAssistant.Data.Enums.TempFolderType tempFolderType = PackageAssistant.Data.Enums.TempFolderType.RootTemp)
        {
            var result = string.Empty;

            switch (tempFolderType)
            {
                case PackageAssistant.Data.Enums.TempFolderType.Local:
                    result = AppPaths.TempFolder;
                    break;
                case PackageAssistant.Data.Enums.TempFolderType.RootTemp:
                    result = AppConfig.SystemTempPath;
                    break;
                default:
                    result = AppPaths.TempFolder;
                    break;
            }

            // TestAccessTo also creates the base folder and writes a probe file into it on every
            // call. The fallback folder is used without another test.
            if (!this.TestAccessTo(result))
            {
                result = AppPaths.TempFolder;
            }

            // Draws names until one doesn't exist yet; the loop has no attempt limit.
            var rnd = new Random();
            string tempPath;
            while (true)
            {
                tempPath = Path.Combine(result, rnd.Next() + AppConfig.TempSuffix);
                // ReSharper disable once InvertIf
                if (!Directory.Exists(tempPath))
                {
                    // Creates the folder with any missing parents. The path is returned whatever
                    // EnsureFolderExists reports, and a creation error is only logged there.
                    this.EnsureFolderExists(tempPath);
                    break;
                }
            }

            result = tempPath;
            return result;
        }
        /// <summary>
        /// Removes the app temp folder, the basket folder and the matching folders under system
        /// temp, and reports true only if all three succeeded. Each cleanup runs before the results
        /// are combined, so one failure doesn't stop the others. The removed app temp folder is
        /// recreated by TestAccessTo or EnsureFolderExists on the next GetWorkTempFolder call.
        /// </summary>
        public bool ClearAllTempFolders()
        {
            var isLocalTempFolder = ClearFolder(AppPaths.TempFolder, true);
            var isAdditionalTempFolder = ClearFolder(AppPaths.BasketFolder, true);
            var temporaryFoldersRemoved = this.ClearTemporaryFolders();

            return isLocalTempFolder & isAdditionalTempFolder & temporaryFoldersRemoved;
        }
        #endregion

        #region Settings
        /// <summary>
        /// Never returns null. A new LocalSettingsData is returned when the file is missing,
        /// unreadable, empty or undecodable; read errors are logged and decode errors are logged by
        /// DeserializeCode.
        /// </summary>
        public LocalSettingsData LoadLocalSettings()
        {
            var localSettings = new LocalSettingsData();
            var localSettingsFilePath = Path.Combine(AppPaths.SettingsFolder, AppPaths.LocalSettingsFile);
            var isLocalSettingsFileExist = File.Exists(localSettingsFilePath);
            if (isLocalSettingsFileExist)
            {
                var localSettingsJson = string.Empty;
                try
                {
                    localSettingsJson = File.ReadAllText(localSettingsFilePath, System.Text.Encoding.UTF8);
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(LoadLocalSettings)), true, LoggingEventType.LocalLogFilesManager);
                }

                if (!string.IsNullOrEmpty(localSettingsJson))
                {
                    var tempLocalSettings = DeserializeCode<LocalSettingsData>(localSettingsJson, false);
                    if (tempLocalSettings != null)
                        localSettings = tempLocalSettings;
                }
            }

            return localSettings;
        }
        /// <summary>
        /// Same fallback rules as LoadLocalSettings: a new GlobalSettings whenever the file is
        /// absent or can't be read or decoded.
        /// </summary>
        public GlobalSettings LoadGlobalSettings()
        {
            var globalSettings = new GlobalSettings();
            var globalSettingsFilePath = Path.Combine(AppPaths.SettingsFolder, AppPaths.GlobalSettingsFile);
            var isGlobalSettingsFileExist = File.Exists(globalSettingsFilePath);
            if (isGlobalSettingsFileExist)
            {
                var globalSettingsJson = string.Empty;
                try
                {
                    globalSettingsJson = File.ReadAllText(globalSettingsFilePath, System.Text.Encoding.UTF8);
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(LoadGlobalSettings)), true, LoggingEventType.LocalLogFilesManager);
                }

                if (!string.IsNullOrEmpty(globalSettingsJson))
                {
                    var tempGlobalSettings = DeserializeCode<GlobalSettings>(globalSettingsJson, false);
                    if (tempGlobalSettings != null)
                        globalSettings = tempGlobalSettings;
                }
            }

            return globalSettings;
        }
        /// <summary>
        /// Returns true only after the encoded settings were written. An encode or folder failure
        /// returns false without logging here, because SerializeCode and EnsureFolderExists log
        /// their own errors. A write exception is logged and also gives false.
        /// </summary>
        public bool SaveLocalSettings(LocalSettingsData localSettings)
        {
            var localSettingsJson = this.SerializeCode(localSettings);
            if (!string.IsNullOrEmpty(localSettingsJson) && this.EnsureFolderExists(AppPaths.SettingsFolder))
            {
                try
                {
                    File.WriteAllText(Path.Combine(AppPaths.SettingsFolder, AppPaths.LocalSettingsFile), localSettingsJson, System.Text.Encoding.UTF8);
                    return true;
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SaveLocalSettings)), true, LoggingEventType.LocalLogFilesManager);
                }
            }
            return false;
        }
        /// <summary>
        /// Same rules as SaveLocalSettings, writing GlobalSettingsFile in the settings folder.
        /// </summary>
        public bool SaveGlobalSettings(GlobalSettings globalSettings)
        {
            var globalSettingsJson = this.SerializeCode(globalSettings);
            if (!string.IsNullOrEmpty(globalSettingsJson) && this.EnsureFolderExists(AppPaths.SettingsFolder))
            {
                try
                {
                    File.WriteAllText(Path.Combine(AppPaths.SettingsFolder, AppPaths.GlobalSettingsFile), globalSettingsJson, System.Text.Encoding.UTF8);
                    return true;
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SaveGlobalSettings)), true, LoggingEventType.LocalLogFilesManager);
                }
            }

            return false;
        }
        /// <summary>
        /// Stores the server's MobileAppInfo list, not Apk objects; LoadApksInfo converts the
        /// records on each load. A failed encode or data-folder creation returns the fixed message
        /// below without writing.
        /// </summary>
        public OperationStatus SaveApksInfo(List<MobileAppInfo> mobilesAppInfo)
        {
            var apksJson = SerializeCode(mobilesAppInfo);
            if (!string.IsNullOrEmpty(apksJson) && this.EnsureFolderExists(AppPaths.DataFolder))
            {
                try
                {
                    File.WriteAllText(Path.Combine(AppPaths.DataFolder, AppPaths.ApksLocalStoreFile), apksJson, System.Text.Encoding.UTF8);
                    return new OperationStatus();
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SaveApksInfo)), true, LoggingEventType.LocalLogFilesManager);
                    return new OperationStatus(e.Message);
                }
            }
            return new OperationStatus("Can't create data folder or serialize apks server responce!");
        }
        /// <summary>
        /// Writes the update info as one encoded line under the client-update lock. It fails with a
        /// message when the update folder can't be created, or when opening or writing throws
        /// (logged).
        /// </summary>
        public OperationStatus SaveClientUpdateInfo(ClientUpdateApiModel clientUpdateApiModel)
        {
            if (EnsureFolderExists(AppPaths.UpdateFolder))
            {
                try
                {
                    lock (this._objLockClientUpdate)
                    {
                        // FileMode.Create truncates any previous info before writing;
                        // FileShare.Read lets other handles read while the file is open here.
                        using (FileStream stream = File.Open(AppPaths.UpdateInfoPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                            {
                                // The file is already truncated at this point. If encoding gives
                                // an empty string, nothing is written and the file stays empty,
                                // which LoadClientUpdateInfo reads as null.
                                var json = SerializeCode(clientUpdateApiModel);
                                if (!string.IsNullOrEmpty(json))
                                    writer.WriteLine(json);
                            }
                        }
                    }
                    return new OperationStatus();
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SaveClientUpdateInfo)), true, LoggingEventType.LocalLogFilesManager);
                    return new OperationStatus("Can't save client update info !!!!! " + e.Message);
                }
            }
            return new OperationStatus("Can't save client update info !!!!!");
        }

        /// <summary>
        /// Returns the first non-empty line decoded, or null when the file is missing, has no
        /// non-empty line, fails to decode, or can't be read (logged).
        /// </summary>
        public ClientUpdateApiModel LoadClientUpdateInfo()
        {
            var path = AppPaths.UpdateInfoPath;

            if (File.Exists(path))
            {
                try
                {
                    lock (this._objLockClientUpdate)
                    {
                        using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                            {
                                while (!reader.EndOfStream)
                                {
                                    var infoJson = reader.ReadLine();
                                    if (!string.IsNullOrEmpty(infoJson))
                                        return this.DeserializeCode<ClientUpdateApiModel>(infoJson, false);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(LoadClientUpdateInfo)), true, LoggingEventType.LocalLogFilesManager);
                }
            }

            return null;
        }

        /// <summary>
        /// Loads the stored MobileAppInfo list and turns each record into an Apk. Missing,
        /// unreadable or undecodable data gives an empty list.
        /// </summary>
        public List<Apk> LoadApksInfo()
        {
            var result = new List<Apk>();

            var fullPathApkCacheFileName = Path.Combine(AppPaths.DataFolder, AppPaths.ApksLocalStoreFile);
            var isApkListFileExist = File.Exists(fullPathApkCacheFileName);
            if (isApkListFileExist)
            {
                var localListJson = string.Empty;
                try
                {
                    localListJson = File.ReadAllText(fullPathApkCacheFileName, System.Text.Encoding.UTF8);
                }
                catch(Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(LoadApksInfo)), true, LoggingEventType.LocalLogFilesManager);
                }

                if (!string.IsNullOrEmpty(localListJson))
                {
                    // true because SaveApksInfo wrote a list root.
                    var localAppList = DeserializeCode<List<MobileAppInfo>>(localListJson, true);
                    // Each record is converted with the current user's sales point id, and records
                    // that ToPAApk turns into null are dropped. This chain is outside the try, so
                    // a missing current user in the settings throws to the caller.
                    if (localAppList != null)
                        result = localAppList.Select(mobileAppInfo =>
                            mobileAppInfo.ToPAApk(
                                ServiceLocator.SettingManager.LocalSettings.CurrentUser.SalesPointId,
                                this, this._mLoggingManager)).Where(apk => apk != null)
                            .ToList();
                }
            }

            return result;
        }
        /// <summary>
        /// Stores the server's BundleApiModel list in ApkFiltersStoreFile; LoadGlobalApkFilters
        /// maps it to GlobalApkFilter when loading.
        /// </summary>
        public OperationStatus SaveApkFilters(List<BundleApiModel> apkFilters)
        {
            var json = this.SerializeCode(apkFilters);
            if (!string.IsNullOrEmpty(json) && this.EnsureFolderExists(AppPaths.DataFolder))
            {
                try
                {
                    File.WriteAllText(Path.Combine(AppPaths.DataFolder, AppPaths.ApkFiltersStoreFile), json, System.Text.Encoding.UTF8);
                    return new OperationStatus();
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SaveApkFilters)), true, LoggingEventType.LocalLogFilesManager);
                    return new OperationStatus(e.Message);
                }
            }
            return new OperationStatus("Can't create data Folder! Or Serialize filters server responce!");
        }
        /// <summary>
        /// An empty list when the file is missing, unreadable or undecodable. Otherwise there is
        /// one GlobalApkFilter per stored bundle, in stored order, from ToPAApkFilter.
        /// </summary>
        public List<GlobalApkFilter> LoadGlobalApkFilters()
        {
            var result = new List<GlobalApkFilter>();

            var fullPathApkCacheFileName = Path.Combine(AppPaths.DataFolder, AppPaths.ApkFiltersStoreFile);
            var is_list_file_exist = File.Exists(fullPathApkCacheFileName);
            if (is_list_file_exist)
            {
                var localListJson = string.Empty;
                try
                {
                    localListJson = File.ReadAllText(fullPathApkCacheFileName, System.Text.Encoding.UTF8);
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(LoadGlobalApkFilters)), true, LoggingEventType.LocalLogFilesManager);
                }

                if (!string.IsNullOrEmpty(localListJson))
                {
                    var localFilters = DeserializeCode<List<BundleApiModel>>(localListJson, true);
                    if (localFilters != null)
                        result = localFilters.Select(json => json.ToPAApkFilter()).ToList();
                }
            }

            return result;
        }

        /// <summary>
        /// Stores the locally edited PackageGroup list in its own file, separate from the server
        /// filters saved by SaveApkFilters.
        /// </summary>
        public OperationStatus SaveLocalApkFilters(List<PackageGroup> baseApkFilters)
        {
            var json = this.SerializeCode(baseApkFilters);
            if (!string.IsNullOrEmpty(json) && this.EnsureFolderExists(AppPaths.DataFolder))
            {
                try
                {
                    File.WriteAllText(Path.Combine(AppPaths.DataFolder, AppPaths.LocalApkFiltersStoreFile), json, System.Text.Encoding.UTF8);
                    return new OperationStatus();
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SaveLocalApkFilters)), true, LoggingEventType.LocalLogFilesManager);
                    return new OperationStatus(e.Message);
                }
            }
            return new OperationStatus("Can't create data Folder! Or Serialize filters server responce!");
        }
        public List<PackageGroup> LoadLocalApkFilters()
        {
            var result = new List<PackageGroup>();

            var fileFullName = Path.Combine(AppPaths.DataFolder, AppPaths.LocalApkFiltersStoreFile);
            var isListFileExist = File.Exists(fileFullName);
            if (isListFileExist)
            {
                var json = string.Empty;
                try
                {
                    json = File.ReadAllText(fileFullName, System.Text.Encoding.UTF8);
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(LoadLocalApkFilters)), true, LoggingEventType.LocalLogFilesManager);
                }

                if (!string.IsNullOrEmpty(json))
                {
                    // The decoded value replaces the empty list directly, so a decode failure
                    // makes this method return null rather than an empty list, and callers see
                    // either.
                    result = DeserializeCode<List<PackageGroup>>(json, true);
                }
            }

            return result;
        }
        #endregion

        #endregion

        #region Additional methods

        /// <summary>
        /// Probes write access by creating path with its parents, then writing and deleting
        /// test.txt in it. Any exception means false and isn't logged. An existing test.txt in that
        /// folder is overwritten and then removed, and a failed delete after a successful write
        /// also gives false.
        /// </summary>
        public bool TestAccessTo(string path)
        {
            var file = Path.Combine(path, "test.txt");
            try
            {
                Directory.CreateDirectory(path);
                File.WriteAllText(file, "text");
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Deletes every file under folder, subfolders included, whose full path is not in
        /// excludedPathes; directories remain. Exclusions match by exact, case-sensitive string
        /// equality against the paths Directory.GetFiles returns (folder joined with the relative
        /// path). An excluded path written differently, for example with other casing, is still
        /// deleted.
        /// </summary>
        public void ClearAllFilesInFolderExcept(string folder, List<string> excludedPathes, Action<int> listener, CancellationToken cancellationToken)
        {
            // Outside the try: Directory.GetFiles throws if folder is missing, so the Clear*Async
            // callers check for or create the folder first.
            var files = Directory.GetFiles(folder, "*.*", SearchOption.AllDirectories).Where(name => !excludedPathes.Contains(name)).ToArray();

            for (var i = 0; i < files.Length; i++)
            {
                try
                {
                    // Cancellation is checked before each file and only stops the loop; the
                    // remaining files stay and nothing is thrown.
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    // Progress is reported before each delete in whole percent: with 4 files the
                    // listener sees 0, 25, 50 and 75, never 100, and an empty folder never calls
                    // it. If the listener throws, the catch logs it and that file's delete is
                    // skipped.
                    listener.Invoke(i * 100 / files.Length);
                    // A locked or read-only file makes this throw; the error is logged and the
                    // loop moves on to the next file.
                    File.Delete(files[i]);
                }
                catch (Exception e)
                {
                    _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(ClearAllFilesInFolderExcept)), true, LoggingEventType.LocalLogFilesManager);
                }
            }
        }
        /// <summary>
        /// Appends one encoded stats record per call, or creates the file with it. It uses the same
        /// OK/Cancel retry loop as the analytics cache, and each failed attempt is logged. Cancel
        /// loses the record.
        /// </summary>
        public void SavePlayerStats(PlayerStatsApiModel playerStats)
        {
            this.EnsureFolderExists(AppPaths.DataFolder);

            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.PlayerStatsStoreFile));
            string json;
            var isSave = false;
            if (fi.Exists)
            {
                while (!isSave)
                {
                    try
                    {
                        lock (this._objLockPlayerStat)
                        {
                            using (var fs = fi.Open(FileMode.Append, FileAccess.Write))
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(playerStats);
                                sw.WriteLine(json);
                            }
                            isSave = true;
                        }
                    }
                    catch (Exception e)
                    {
                        var pressedButton = MessageBox.Show("We can't save player stats local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                        _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SavePlayerStats)), true, LoggingEventType.LocalLogFilesManager);
                    }
                }
            }
            else
            {
                while (!isSave)
                {
                    try
                    {
                        lock (this._objLockPlayerStat)
                        {
                            using (var fs = fi.Create())
                            using (var sw = new StreamWriter(fs))
                            {
                                json = SerializeCode(playerStats);
                                sw.WriteLine(json);
                            }
                            isSave = true;
                        }
                    }
                    catch (Exception e)
                    {
                        var pressedButton = MessageBox.Show("We can't save player stats local to " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact the developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isSave = true;
                        _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(SavePlayerStats)), true, LoggingEventType.LocalLogFilesManager);
                    }
                }
            }
        }

        /// <summary>
        /// Reads all appended stats records line by line under the player-stat lock, skipping blank
        /// and undecodable lines. A mid-read failure returns what was read so far and logs the last
        /// line.
        /// </summary>
        public List<PlayerStatsApiModel> LoadPlayerStats()
        {
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.PlayerStatsStoreFile));
            var result = new List<PlayerStatsApiModel>();
            var json = string.Empty;
            if (fi.Exists)
            {
                try
                {
                    lock (this._objLockPlayerStat)
                    {
                        using (var fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var sr = new StreamReader(fs))
                        {
                            while (!sr.EndOfStream)
                            {
                                json = sr.ReadLine();

                                if (!string.IsNullOrEmpty(json))
                                {
                                    var stat = this.DeserializeCode<PlayerStatsApiModel>(json, false);
                                    if (stat != null)
                                        result.Add(stat);
                                }
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    var additionMessage = new Dictionary<string, object>
                    {
                        {"Loading of player stats has been failed. Json: ", json }
                    };

                    var loggingData = new ExceptionDetails(e, additionMessage, nameof(LoadPlayerStats));
                    _mLoggingManager.WriteLocal(loggingData, true, LoggingEventType.LocalLogFilesManager);
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes the stats file under its lock, retrying through the OK/Cancel prompt until the
        /// delete works or the user cancels. A missing file is left as is and no prompt appears.
        /// </summary>
        public void DeletePlayerStats()
        {
            this.EnsureFolderExists(AppPaths.DataFolder);
            var fi = new FileInfo(Path.Combine(AppPaths.DataFolder, AppConfig.PlayerStatsStoreFile));
            bool isDone = false;
            if (fi.Exists)
            {
                while (!isDone)
                {
                    try
                    {
                        lock (this._objLockPlayerStat)
                        {
                            fi.Delete();
                            isDone = true;
                        }
                    }
                    catch (Exception)
                    {
                        var pressedButton = MessageBox.Show("We can't delete player stats from " + fi.FullName + ". Please free the file and press OK. If the error repeats click \"Cancel\" and contact with developer.", "Can't save to " + fi.Name, MessageBoxButton.OKCancel, MessageBoxImage.Hand);
                        if (pressedButton == MessageBoxResult.Cancel)
                            isDone = true;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Reverses SerializeCode: Base64 text, then bytes, then a BSON reader, then T.
        /// ReadRootValueAsArray must be true when T is a list, because SerializeCode stores a list
        /// root as an index-keyed BSON document. Bad Base64, malformed BSON or a type mismatch is
        /// logged and returns null, which every caller checks or passes on.
        /// </summary>
        private T DeserializeCode<T>(string json, bool onlyLists) where T : class
        {
            try
            {
                using (BsonReader reader = new BsonReader(new MemoryStream(Convert.FromBase64String(json))) { ReadRootValueAsArray = onlyLists })
                {
                    return new JsonSerializer().Deserialize<T>(reader);
                }
            }
            catch (Exception e)
            {
                _mLoggingManager.WriteLocal(new ExceptionDetails(e, null, nameof(DeserializeCode)), true, LoggingEventType.LocalLogFilesManager);
                return null;
            }
        }

        /// <summary>
        /// Overwrites the whole download-record file under the download-info lock.
        /// </summary>
        public OperationStatus SaveApkFilesDownloadInfo(List<IdentifiedFileFingerprint> apkFilesDownloadInfo)
        {
            lock (_objLockDownloadInfo)
            {
                return SaveObjectToFile(AppPaths.DataFolder, AppPaths.ApkFilesDownloadInfoStoreFile, apkFilesDownloadInfo);
            }
        }

        /// <summary>
        /// Never null: a missing or undecodable file yields an empty list through
        /// LoadObjectFromFile's default.
        /// </summary>
        public List<IdentifiedFileFingerprint> LoadApkFilesDownloadInfo()
        {
            lock (_objLockDownloadInfo)
            {
                return LoadObjectFromFile<List<IdentifiedFileFingerprint>>(AppPaths.DataFolder, AppPaths.ApkFilesDownloadInfoStoreFile, true);
            }
        }

        /// <summary>
        /// Upserts one record by Id: load the list, remove every entry with the same Id, append the
        /// new one, save. For example, stored [A, B] plus a new B gives [A, B'], with B' moved to
        /// the end. The lock spans the whole read-modify-write so two calls can't drop each other's
        /// records.
        /// </summary>
        public OperationStatus SaveApkFileDownloadInfo(IdentifiedFileFingerprint downloadingInfo)
        {
            lock (_objLockDownloadInfo)
            {
                var downloadInfo = LoadApkFilesDownloadInfo();
                downloadInfo.RemoveAll(info => info.Id == downloadingInfo.Id);
                downloadInfo.Add(downloadingInfo);
                return SaveApkFilesDownloadInfo(downloadInfo);
            }
        }

        /// <summary>
        /// Offers, offer prefs and media records have no lock of their own; each save overwrites
        /// its whole file through SaveObjectToFile.
        /// </summary>
        public OperationStatus SaveMarketingOffers(List<MarketingOffer> marketingOffers)
            => SaveObjectToFile(AppPaths.DataFolder, AppPaths.MarketingOffersStoreFile, marketingOffers);

        /// <summary>
        /// onlyLists is true because the stored root is a list; a missing or bad file gives an
        /// empty list.
        /// </summary>
        public List<MarketingOffer> LoadMarketingOffers()
            => LoadObjectFromFile<List<MarketingOffer>>(AppPaths.DataFolder, AppPaths.MarketingOffersStoreFile, true);

        public OperationStatus SaveMarketingOfferPrefs(OfferPrefsApiModel marketingOfferPrefs)
            => SaveObjectToFile(AppPaths.DataFolder, AppPaths.MarketingOfferPrefsStoreFile, marketingOfferPrefs);

        /// <summary>
        /// false here because the prefs are stored as a single object; a missing file gives a new
        /// OfferPrefsApiModel.
        /// </summary>
        public OfferPrefsApiModel LoadMarketingOfferPrefs()
            => LoadObjectFromFile<OfferPrefsApiModel>(AppPaths.DataFolder, AppPaths.MarketingOfferPrefsStoreFile, false);

        public OperationStatus SavePlayerMediaInfo(List<MediaFileRecord> playerMedia)
            => SaveObjectToFile(AppPaths.DataFolder, AppPaths.PlayerMediaStoreFile, playerMedia);

        /// <summary>
        /// Empty list when nothing was saved or the file can't be decoded.
        /// </summary>
        public List<MediaFileRecord> LoadPlayerMediaInfo()
            => LoadObjectFromFile<List<MediaFileRecord>>(AppPaths.DataFolder, AppPaths.PlayerMediaStoreFile, true);

        /// <summary>
        /// Deletes every file in the folder that holds the company image, the image included, on
        /// the calling thread, and then reports 100 even when the folder was absent. Each progress
        /// value is delivered by blocking on the listener's task with Wait(). Returns the image
        /// path when the global settings allow a company logo, otherwise an empty string.
        /// </summary>
        public async Task<string> ClearCompanyLogoFolderAsync(Func<int, Task> listener, CancellationToken cancellationToken)
        {
            var logoFolder = Path.GetDirectoryName(Settings.CompanyImageFilePath);
            if (Directory.Exists(logoFolder))
                ClearAllFilesInFolderExcept(logoFolder, new List<string>(), p => listener(p).Wait(), cancellationToken);
            await listener(100);
            return ServiceLocator.SettingManager.GlobalSettings.AllowCompanyLogo ? Settings.CompanyImageFilePath : string.Empty;
        }

        // Removes the files of the packages folder that no app of the market needs.
        public async Task ClearPackagesFolderAsync(Func<int, Task> listener)
        {
            // The folder is created if missing so Directory.GetFiles can't throw. The kept paths
            // come from ApkManager, are read on the worker thread and are compared as exact
            // strings. CancellationToken.None makes the sweep uncancellable, and no final 100 is
            // reported.
            if (EnsureFolderExists(AppPaths.PackagesFolder))
                await Task.Run(() => ClearAllFilesInFolderExcept(AppPaths.PackagesFolder, ServiceLocator.ApkManager.GetAllNeededFilePathes(), p => listener(p).Wait(), CancellationToken.None));
        }

        /// <summary>
        /// Runs ApkManager's corrupted-file scan on the thread pool, turning each asynchronous
        /// progress report into a blocking Wait.
        /// </summary>
        public Task TryToFindUnpackedApksAsync(Func<int, Task> listener, CancellationToken cancellationToken)
            => Task.Run(() => ServiceLocator.ApkManager.StartLookingForCorruptedApkFiles(p => listener(p).Wait(), cancellationToken));

        // The APK files of the user's own packages folder; each file is named after its package.
        public async Task<List<Apk>> GetApksFromLocalFolderAsync(string folder, bool searchSubfolders, bool skipCorrupted, CancellationToken cancellationToken, Action<int> listener)
        {
            // Moves the rest onto a thread-pool thread, so the directory scan and corruption
            // checks below don't block the caller's context.
            await Task.Delay(1).ConfigureAwait(false);
            var result = new List<Apk>();
            if (!Directory.Exists(folder))
                return result;

            // Only files ending in ApkExtension are taken; with searchSubfolders false only the
            // top folder is scanned.
            var files = Directory.GetFiles(folder, "*" + AppConfig.ApkExtension, searchSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            // Cancellation ends the loop and returns the Apks built so far instead of throwing.
            for (var i = 0; i < files.Length && !cancellationToken.IsCancellationRequested; i++)
            {
                // Percent before each file: with 8 files the listener gets 0, 12, 25, 37, 50, 62,
                // 75, 87, and no 100 is sent.
                listener(i * 100 / files.Length);
                // The file name without its extension fills the package-name positions of both
                // constructors below, and packageName + ".png" is passed to Apk.
                var packageName = Path.GetFileNameWithoutExtension(files[i]);
                var apkFile = new ApkFileInfo(string.Empty, files[i], string.Empty, Path.GetFileName(files[i]), 0, string.Empty, string.Empty, 0,
                    new string[0], 0, packageName, packageName, new string[0], this, _mLoggingManager) { LocalPath = Path.GetDirectoryName(files[i]) };
                apkFile.CheckForCorruption();
                // Corrupted files are skipped only when skipCorrupted is set; otherwise they are
                // returned like any other file.
                if (skipCorrupted && apkFile.IsCorrupted)
                    continue;

                result.Add(new Apk(packageName, files[i], packageName + ".png", string.Empty, packageName, new List<ApkFileInfo> { apkFile }, 0, this, _mLoggingManager));
            }

            return result;
        }

        // Removes the offer icons that no current offer shows.
        public Task ClearOfferIconsFolderAsync(IEnumerable<string> keptIconPaths, Func<int, Task> listener, CancellationToken cancellationToken)
        {
            // When the folder is missing, a completed task is returned and the listener is never
            // called.
            var offersIconsFolder = AppPaths.OfferIconsFolder;
            if (!Directory.Exists(offersIconsFolder))
                return Task.CompletedTask;

            // keptIconPaths is enumerated on the worker thread, and only files whose full path
            // matches one of those strings exactly survive.
            return Task.Run(() => ClearAllFilesInFolderExcept(offersIconsFolder, keptIconPaths.ToList(), p => listener(p).Wait(), cancellationToken));
        }
    }
}
