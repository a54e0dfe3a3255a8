/*
 * Plain data models for device work: retry counters, capture of adb shell output, exception
 * context, install outcomes, file and backup records, and registration data. Many of them only
 * hold values set in a constructor, but a few contain logic. ParsedDeviceFile turns each server
 * JSON entry (DeviceFileInfo) into a storage type, a storage root and a sub-path, and
 * ParseFromJson drops the entries that fail. BackupSummary builds per-type media totals and
 * per-directory apk totals as files are added one at a time. ScreenshotOutputReceiver collects
 * shell output line by line, and its properties then answer questions about the whole captured
 * text.
 */
using PackageAssistant.Data.Enums;
using PackageAssistant.DI;
using PackageAssistant.DI.Interfaces;
using SharpAdbClient;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace App
{
    /// <summary>
    /// Tracks progress as current and total counts plus the last error text; all three start at
    /// zero or empty.
    /// </summary>
    public class RetryCounter
    {
        #region properties

        private int _total;

        private int _current;

        private string _lastError;

        /// <summary>
        /// True until an error is recorded, and true again after SetLastError is given null or an
        /// empty string.
        /// </summary>
        public bool HasNoError => string.IsNullOrEmpty(_lastError);

        #endregion properties

        #region constructors

        public RetryCounter()
        {
            _total = 0;
            _current = 0;
            _lastError = string.Empty;
        }

        #endregion constructors

        #region methods

        public void SetTotal(int total) => _total = total;

        public void SetCurrent(int current) => _current = current;

        public void IncrementCurrent() => _current++;

        public void SetLastError(string error) => _lastError = error;

        /// <summary>
        /// Formats as current/total; for example, current 2 and total 5 give "2/5".
        /// </summary>
        public override string ToString() => string.Format("{0}/{1}", _current, _total);

        #endregion methods
    }

    #region adb

    /// <summary>
    /// Keeps every line of adb shell output so it can be inspected after the command ends, and
    /// picks out the screenshot path as the lines arrive.
    /// </summary>
    internal class ScreenshotOutputReceiver : IShellOutputReceiver
    {
        private readonly StringBuilder _receiver;

        private readonly ILoggingManager _logDevice;

        private readonly string _screenshotKeyphrase = "Screenshot was saved in ";

        public string ScreenshotPath { get; private set; }

        /// <summary>
        /// Searches the whole captured text, so the answer only means something once all output has
        /// been received; it stays true until the completion phrase appears anywhere in it.
        /// </summary>
        public bool IsTestIncomplete => !_receiver.ToString().Contains("Successful completion of autotest");

        public ScreenshotOutputReceiver(ILoggingManager logDevice)
        {
            _receiver = new StringBuilder();
            _logDevice = logDevice;
            ScreenshotPath = string.Empty;
        }

        public void AddOutput(string line)
        {
            _receiver.AppendLine(line);
            // Takes the text after the first occurrence of the phrase on this line; for example,
            // "Screenshot was saved in /sdcard/a.png" yields "/sdcard/a.png". A later matching
            // line overwrites the value, so the last reported path wins.
            if (line.Contains(_screenshotKeyphrase))
            {
                ScreenshotPath = line.Substring(line.IndexOf(_screenshotKeyphrase) + _screenshotKeyphrase.Length);
            }
        }

        /// <summary>
        /// Writes the entire buffer to the local log without clearing it, so a second call logs the
        /// same text again; any exception thrown by logging is swallowed here.
        /// </summary>
        public void Flush()
        {
            try
            {
                _logDevice.WriteLogLocal(_receiver.ToString());
            }
            catch { }
        }
    }

    /// <summary>
    /// Bundles an exception with optional extra attributes and the name of the member where it was
    /// caught, so all three can be logged together.
    /// </summary>
    public class ExceptionDetails
    {
        private readonly Exception _exception;
        private readonly IDictionary<string, object> _attributes;
        private readonly string _exceptionPoint;

        /// <summary>
        /// When the caller omits exceptionPoint, the compiler fills it with the calling member's
        /// name, so call sites pass only the exception and the attributes.
        /// </summary>
        public ExceptionDetails(Exception exception, IDictionary<string, object> customUserAttributes = null, [System.Runtime.CompilerServices.CallerMemberName] string exceptionPoint = null)
        {
            _exception = exception;
            _attributes = customUserAttributes;
            _exceptionPoint = exceptionPoint;
        }

        public Exception Exception => _exception;

        public string Message => _exception?.Message ?? string.Empty;

        /// <summary>
        /// Returns an empty string when no attributes were given; otherwise it serializes all
        /// values first and then formats the resulting dictionary as text.
        /// </summary>
        public string FormattedData
        {
            get
            {
                IDictionary<string, object> serialized = _attributes == null ? null : DictionaryExtensions.SerializeAllValues(_attributes);
                return (serialized == null ? null : DictionaryExtensions.ToFormattedString(serialized)) ?? string.Empty;
            }
        }

        /// <summary>
        /// Yields the member name, ": ", the exception's ToString (type, message and stack trace),
        /// a newline, then FormattedData; a null exception leaves its part empty.
        /// </summary>
        public string GetDetailsAsString() => $"{_exceptionPoint}: {_exception}{Environment.NewLine}{FormattedData}";
    }

    /// <summary>
    /// A trace listener that keeps everything written to it in memory; GetText returns all text
    /// gathered so far, and nothing ever clears it.
    /// </summary>
    public class StringTraceListener : TraceListener
    {
        private readonly StringBuilder _sb = new StringBuilder();

        public override void Write(string message)
        {
            _sb.Append(message);
        }

        public override void WriteLine(string message)
        {
            _sb.AppendLine(message);
        }

        public string GetText() => _sb.ToString();
    }

    #endregion adb

    #region apk flash

    /// <summary>
    /// Result of an apk install: a status, plus the error text when the status came from an
    /// exception.
    /// </summary>
    public class InstallationOutcome
    {
        /// <summary>
        /// Error description
        /// </summary>
        public string ErrorMessage { get; }

        public InstallationStatusResult InstallationResult { get; }

        #region constructors

        /// <summary>
        /// A parameterless construction counts as a failure with UnknownError, not as a success.
        /// </summary>
        public InstallationOutcome()
            : this(false)
        { }

        public InstallationOutcome(bool flashResult)
        {
            // Good init
            if (flashResult)
            {
                this.ErrorMessage = string.Empty;
                this.InstallationResult = InstallationStatusResult.Successful;
            }
            // Bad init
            else
            {
                this.ErrorMessage = string.Empty;
                this.InstallationResult = InstallationStatusResult.UnknownError;
            }
        }

        /// <summary>
        /// Derives the status by parsing the exception message and also keeps that message verbatim
        /// as ErrorMessage; a null exception throws NullReferenceException here.
        /// </summary>
        public InstallationOutcome(Exception exception)
        {
            ErrorMessage = exception.Message;
            InstallationResult = StatusTextExtensions.ParseInstallResult(exception.Message);
        }

        /// <summary>
        /// Wraps an already known status and leaves the error message empty.
        /// </summary>
        public InstallationOutcome(InstallationStatusResult installationResult)
        {
            this.InstallationResult = installationResult;
            this.ErrorMessage = string.Empty;
        }

        #endregion constructors

        #region Properties

        public bool IsSuccessful => InstallationResult == InstallationStatusResult.Successful;

        public bool IsUnknownError => InstallationResult == InstallationStatusResult.UnknownError;

        #endregion Properties
    }

    #endregion apk flash

    /// <summary>
    /// Describes an apk file on local disk by path, package name and app label; all three are fixed
    /// at construction.
    /// </summary>
    public class LocalApkFileInfo : IApkFile
    {
        /// <summary>
        /// Full path: 'C:\PA\1234-4567-8945-1234.apk'
        /// </summary>
        public string FullFilePath { get; }

        public string PackageName { get; }

        /// <summary>
        /// Example: 'CakeApp'
        /// </summary>
        public string AppLabel { get; }

        #region constructors

        public LocalApkFileInfo(string fullFilePath, string packageName, string appLabel)
        {
            FullFilePath = fullFilePath;
            PackageName = packageName;
            AppLabel = appLabel;
        }

        #endregion constructors
    }

    public class FileFingerprint
    {
        public long Size { get; set; }

        public string Md5Hash { get; set; }
    }

    /// <summary>
    /// Login outcome in which both flags default to false, so new LoginResult() means a failed
    /// login with no password change; the isNeedToUpdate argument feeds IsNeedToCahngePassword.
    /// </summary>
    public class LoginResult
    {
        public bool IsSuccessful { get; }

        public bool IsNeedToCahngePassword { get; }

        public LoginResult(bool isSuccessful = false, bool isNeedToUpdate = false)
        {
            IsSuccessful = isSuccessful;
            IsNeedToCahngePassword = isNeedToUpdate;
        }
    }

    /// <summary>
    /// Carries an optional message; the parameterless form starts with an empty one.
    /// </summary>
    public class OperationStatus
    {
        public string Message { get; }

        public bool IsMessageEmpty => string.IsNullOrEmpty(Message);

        public OperationStatus()
        {
            Message = string.Empty;
        }

        public OperationStatus(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// Holds either Data with an empty message, which makes IsMessageEmpty true, or a message with
    /// Data left at default(T); IsMessageEmpty is what tells the two forms apart.
    /// </summary>
    public class OperationResult<T> : OperationStatus
    {
        public T Data { get; }

        public OperationResult(T data)
        {
            Data = data;
        }

        public OperationResult(string message)
            : base(message)
        {
        }
    }

    public class AppShortcut
    {
        public string Label { get; }

        public string IconPath { get; }

        #region constructors

        public AppShortcut(string label, string iconPath)
        {
            Label = label;
            IconPath = iconPath;
        }

        #endregion constructors
    }

    /// <summary>
    /// Records a file move from OldPath to NewPath; success is judged only by the absence of an
    /// error message.
    /// </summary>
    public class FileMoveResult
    {
        public string OldPath { get; set; }

        public string NewPath { get; set; }

        public string ErrorMessage { get; set; }

        public string Label { get; }

        /// <summary>
        /// For example, error "Denied", old "a.apk" and new "b.apk" give "Denied a.apk -&gt;
        /// b.apk"; with no error the text starts with a space.
        /// </summary>
        public string Description => ErrorMessage + " " + OldPath + " -> " + NewPath;

        /// <summary>
        /// True if success, else False
        /// </summary>
        public bool IsSuccessful => string.IsNullOrEmpty(ErrorMessage);

        public bool IsCompleted { get; }

        /// <summary>
        /// Uses an ordinal, case-sensitive comparison; it is true after the single-path
        /// constructor, which sets both paths to the same value.
        /// </summary>
        public bool IsUnchanged => string.Equals(NewPath, OldPath);

        #region constructors

        public FileMoveResult(string oldPath)
        {
            OldPath = oldPath;
            NewPath = oldPath;
        }

        /// <summary>
        /// Leaves ErrorMessage null, so this result counts as successful.
        /// </summary>
        public FileMoveResult(string oldPath, string newPath)
        {
            OldPath = oldPath;
            NewPath = newPath;
        }

        public FileMoveResult(string oldPath, string newPath, string errorMessage)
        {
            OldPath = oldPath;
            NewPath = newPath;
            ErrorMessage = errorMessage;
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// Sets the error on this same instance and returns it for chaining; a non-empty message
        /// turns IsSuccessful to false.
        /// </summary>
        public FileMoveResult WithError(string message)
        {
            ErrorMessage = message;
            return this;
        }
        #endregion methods
    }

    /// <summary>
    /// Holds registration fields and builds an Android "am instrument" command that runs one
    /// instrumentation test method, passing each field as an -e key value extra. Free-text fields
    /// go through EscapeSpecialCharacters, but gender and the birth date parts are inserted as
    /// given, so they must not contain spaces or shell-special characters.
    /// </summary>
    public class AccountRegistrationData
    {
        public string Name { get; }

        public string Surname { get; }

        public string CurrentGender { get; }

        public string Login { get; }

        public string ConfirmPassword { get; }

        public string PhoneNumber { get; }

        /// <summary>
        /// Day
        /// </summary>
        public string BirthDay { get; }

        /// <summary>
        /// Month
        /// </summary>
        public int BirthMonth { get; }

        /// <summary>
        /// Year
        /// </summary>
        public string BirthYear { get; }

        #region constructors

        public AccountRegistrationData(string name, string surname, string currentGender, string login, string confirmPassword, string phoneNumber, string birthDay, int birthMonth, string birthYear)
        {
            Name = name;
            Surname = surname;
            CurrentGender = currentGender;
            Login = login;
            ConfirmPassword = confirmPassword;
            PhoneNumber = phoneNumber;
            BirthDay = birthDay;
            BirthMonth = birthMonth;
            BirthYear = birthYear;
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// Returned 'cmd' command for register Google account
        /// </summary>
        public string BuildInstrumentCommand() => $"am instrument -w -r   -e debug false -e class com.example.as.apkinstallhelper.GoogleRegistration.GoogleRegistrationTest#googleRegistrationTest -e Name {StringExtensions.EscapeSpecialCharacters(Name)} -e Surname {StringExtensions.EscapeSpecialCharacters(Surname)} -e Gender {CurrentGender} -e Login {StringExtensions.EscapeSpecialCharacters(Login)} -e Password {StringExtensions.EscapeSpecialCharacters(ConfirmPassword)} -e PhoneNumber {StringExtensions.EscapeSpecialCharacters(PhoneNumber)} -e BirthDay {BirthDay} -e BirthMonth {BirthMonth} -e BirthYear {BirthYear} com.example.as.apkinstallhelper.test/androidx.test.runner.AndroidJUnitRunner";

        #endregion methods
    }

    /// <summary>
    /// Pairs a month's display text with its Month value.
    /// </summary>
    public class MonthInfo
    {
        public string LocalizedMonth { get; }

        public Month Month { get; }

        public MonthInfo(string localizedMonth, Month month)
        {
            LocalizedMonth = localizedMonth;
            Month = month;
        }
    }

    public class PackageGroup
    {
        public string Name { get; set; }

        public string[] PackageNames { get; set; }

        public bool IsFixed { get; set; }

        public bool IsRequiredForChoice { get; set; }
    }

    /// <summary>
    /// File record with value equality over Id, Name, FolderId and Path, so it can be used in hash
    /// sets and as a dictionary key.
    /// </summary>
    public class MediaFileRecord
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public long FolderId { get; set; }

        public string Path { get; set; }

        #region constructors

        public MediaFileRecord()
        { }

        public MediaFileRecord(long id, string name, long folderId, string path)
        {
            Id = id;
            Name = name;
            FolderId = folderId;
            Path = path;
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// Equal only when obj is a MediaFileRecord and all four fields match; strings compare
        /// ordinally, and two null Names or two null Paths count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is MediaFileRecord path &&
                    Id == path.Id &&
                    Name == path.Name &&
                    FolderId == path.FolderId &&
                    Path == path.Path;
        }

        /// <summary>
        /// Folds the same four fields that Equals checks into one value by repeated
        /// multiply-and-add, so equal records always produce equal hashes; EqualityComparer handles
        /// null strings.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = -130849500;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + FolderId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Path);
            return hashCode;
        }

        #endregion methods
    }

    /// <summary>
    /// Obtained by parsing <see cref="ParsedDeviceFile.ParseFromJson(string)"/>
    /// It has this JSON representation:
    /// {
    ///     "filePath": "C:\\PA\\BackUp\\Saveo\\data\\app\\Saveo_2.0.3.33_APKPure\\split_base.apk.apk",
    ///     "fileLength": 24426274
    /// }
    /// </summary>
    public class DeviceFileInfo
    {
        /// <summary>
        /// The lower-case property names match the keys of the server JSON.
        /// </summary>
        public string filePath { get; set; }

        public long fileLength { get; set; }

        /// <summary>
        /// Joins DeviceTempDirectory and the file name by plain concatenation, with no separator
        /// added between them.
        /// </summary>
        public string DestinationPath => AppConfig.DeviceTempDirectory + Path.GetFileName(filePath);
    }

    /// <summary>
    /// Object is converted from <see cref="DeviceFileInfo"/>. 
    /// Paths to files stored on the device are parsed to create all needed information.
    /// We also store original path to avoid mistakes.
    /// </summary>
    public class ParsedDeviceFile
    {
        public string FullFilePath { get; }

        /// <summary>
        /// The only settable property; the constructor starts it at StorageType.None.
        /// </summary>
        public StorageType SendTo { get; set; }

        public long FileSize { get; }

        /// <summary>
        /// Rounds up to whole units of 1048576 bytes: 24426274 bytes is about 23.29 units, which
        /// gives 24, and zero bytes gives 0.
        /// </summary>
        public int SizeInMegabytes => Convert.ToInt32(Math.Ceiling(FileSize / 1048576.0));

        public StorageType StorageType { get; }

        public string StoragePath { get; }

        public string SubPath { get; }

        public string FileName { get; }

        /// <summary>
        /// False when no storage root was recognized, when the sub-path could not be found, or when
        /// construction threw; ParseFromJson drops such entries.
        /// </summary>
        public bool SuccessfullyParsed { get; }

        #region constructors

        public ParsedDeviceFile(DeviceFileInfo info)
        {
            try
            {
                FullFilePath = info.filePath;
                FileSize = info.fileLength;
                FileName = System.IO.Path.GetFileName(info.filePath);

                SendTo = StorageType.None;

                // Walks the group names in the regex's own order. The first successful group named
                // InternalStorageHeader or ExternalStorageHeader sets the storage type and root,
                // and every other group, including the whole-match group "0", is ignored.
                Regex regexStorage = new Regex(SharpAdbClient.ConstFactory.RegexStoragePattern);
                GroupCollection groups = regexStorage.Match(info.filePath).Groups;
                foreach (var groupName in regexStorage.GetGroupNames())
                {
                    // It's means 'Success' condition
                    if (groups[groupName].Success)
                    {
                        if (groupName == SharpAdbClient.ConstFactory.InternalStorageHeader)
                        {
                            StorageType = StorageType.Internal;
                            StoragePath = groups[groupName].Value;

                            SuccessfullyParsed = true;
                            break;
                        }
                        else if (groupName == SharpAdbClient.ConstFactory.ExternalStorageHeader)
                        {
                            StorageType = StorageType.External;
                            StoragePath = groups[groupName].Value;

                            SuccessfullyParsed = true;
                            break;
                        }
                    }
                }

                // Without a recognized root there is nothing to strip from the path, so the
                // constructor stops here and leaves SubPath null.
                if(SuccessfullyParsed == false)
                {
                    StorageType = StorageType.None;
                    return;
                }

                // Captures the text between the storage root and the file name, both escaped so
                // they match literally. For example, root "/storage/emulated/0" and path
                // "/storage/emulated/0/DCIM/a.jpg" give SubPath "/DCIM/"; the lazy group stops at
                // the first occurrence of the file name after the root.
                Regex regexGetPath = new Regex(Regex.Escape(StoragePath) + "(.*?)" + Regex.Escape(FileName));
                Match match = regexGetPath.Match(info.filePath);

                if (match.Success && match.Groups.Count > 1 && match.Groups[1].Success)
                {
                    SubPath = match.Groups[1].Value;
                    SuccessfullyParsed = true;
                }
                else
                {
                    SuccessfullyParsed = false;
                }
            }
            catch (Exception e)
            {
                // Logs any failure with the raw path attached and marks the instance unparsed,
                // instead of letting the exception escape the constructor.
                ExceptionDetails enhancedException = new ExceptionDetails(e, new Dictionary<string, object> { { " Error converting file path from PAHelper Server ", info.filePath } });
                ServiceLocator.LoggingManager.WriteLocal(enhancedException, false, 15);

                this.SuccessfullyParsed = false;
            }
        }

        #endregion constructors

        #region methods
        /// <summary>
        /// Deserializes the JSON array, builds one ParsedDeviceFile per entry and keeps only those
        /// that parsed. Input "[]" gives an empty array, but malformed JSON or a JSON null is
        /// logged and returns null, so callers must handle both empty and null.
        /// </summary>
        public static ParsedDeviceFile[] ParseFromJson(string serverResponse)
        {
            try
            {
                DeviceFileInfo[] infos = Newtonsoft.Json.JsonConvert.DeserializeObject<DeviceFileInfo[]>(serverResponse);
                return infos.Select(x => new ParsedDeviceFile(x)).Where(x => x.SuccessfullyParsed).ToArray();
            }
            catch (Exception e)
            {
                ExceptionDetails enhancedException = new ExceptionDetails(e, new Dictionary<string, object> { { " Parsing Error - PAHelper Server rerult ", serverResponse } });
                ServiceLocator.LoggingManager.WriteLocal(enhancedException, true, 15);
            }

            return null;
        }

        #endregion methods
    }

    /// <summary>
    /// Gathers backup totals as files are reported one at a time: which data types occur, the count
    /// and size per media type, and per-directory apk sizes.
    /// </summary>
    public class BackupSummary
    {
        public HashSet<DeviceDataType> DataTypes { get; private set; }

        public Dictionary<DeviceDataType, MediaTypeStats> MediaFiles { get; private set; }

        public BackupAppsSummary BackupAppsInfo { get; private set; }

        #region  ---constructors---

        public BackupSummary()
        {
            this.DataTypes = new HashSet<DeviceDataType>();
            this.MediaFiles = new Dictionary<DeviceDataType, MediaTypeStats>();
            this.BackupAppsInfo = new BackupAppsSummary();
        }
        #endregion

        /// <summary>
        /// The first file of a type creates its stats with count 1, and later files add to them;
        /// for example, files of 100 and 250 bytes give Count 2 and Size 350.
        /// </summary>
        public void AddMediaFile(DeviceDataType operation, long size)
        {
            DataTypes.Add(operation);
            if (MediaFiles.ContainsKey(operation))
            {
                MediaFiles[operation].Count++;
                MediaFiles[operation].Size += size;
            }
            else
            {
                MediaFiles.Add(operation, new MediaTypeStats(operation, 1, size));
            }
        }

        /// <summary>
        /// Добавлем информацию о приложении, весь объем и его составляющие
        /// </summary>
        public void AddBackupApp(string fileName, long size)
        {
            // Needs at least three path segments, or it throws IndexOutOfRangeException. Segment 1
            // is the app directory and segment 2 the apk file name, so "x\AppDir\base.apk" with
            // Windows separators gives AppDir and base.apk. A name containing
            // AppConfig.ConfigPrefix is marked as not the main apk, and the size is added to both
            // the overall total and the directory total.
            var splitedPath = fileName.Split(Path.DirectorySeparatorChar);

            // Application directory name
            var directoryName = splitedPath[1];

            // Apk file name
            var friendlyFilename = splitedPath[2];

            // Check main apk
            var isMainApk = !friendlyFilename.Contains(AppConfig.ConfigPrefix);

            // Size all of this directory
            this.BackupAppsInfo.Size += size;

            // Check key in colection for preventing KeyNotFound
            if (!this.BackupAppsInfo.BackupApps.ContainsKey(directoryName))
            {
                // The first apk seen for a directory creates its entry. Adding the same apk file
                // name twice for one directory makes Dictionary.Add throw ArgumentException after
                // both sizes were already added.
                this.BackupAppsInfo.BackupApps.Add(directoryName, new BackupAppEntry(directoryName));
            }

            // Size all concrete apks in this directory
            this.BackupAppsInfo.BackupApps[directoryName].Size += size;

            // Add each apk file
            this.BackupAppsInfo.BackupApps[directoryName].Apks.Add(friendlyFilename, new BackupApkEntry(friendlyFilename, isMainApk));
        }
    }

    public class BackupApkEntry
    {
        public bool IsMainApk { get; set; }

        public string FileName { get; set; }

        #region constructors

        public BackupApkEntry(string fileName, bool isMainApk)
        {
            FileName = fileName;
            IsMainApk = isMainApk;
        }

        #endregion constructors
    }

    /// <summary>
    /// Per-directory totals; AddBackupApp passes the backup directory name as packageName and uses
    /// it as the key.
    /// </summary>
    public class BackupAppEntry
    {
        public string PackageName { get; private set; }

        public long Size { get; set; }

        public Dictionary<string, BackupApkEntry> Apks { get; private set; }

        #region constructors

        public BackupAppEntry(string packageName)
        {
            PackageName = packageName;

            Apks = new Dictionary<string, BackupApkEntry>();
        }
        #endregion constructors
    }

    public class BackupAppsSummary
    {
        /// <summary>
        /// Number of distinct app directories added so far.
        /// </summary>
        public int AppCount => BackupApps.Count;

        public long Size { get; set; }

        public Dictionary<string, BackupAppEntry> BackupApps { get; set; }

        #region constructors

        public BackupAppsSummary()
        {
            BackupApps = new Dictionary<string, BackupAppEntry>();
        }
        #endregion constructors
    }

    public class MediaTypeStats
    {
        public DeviceDataType DeviceDataType { get; private set; }

        public int Count { get; set; }

        public long Size { get; set; }

        #region constructors

        public MediaTypeStats(DeviceDataType deviceDataType, int count, long size)
        {
            DeviceDataType = deviceDataType;
            Count = count;
            Size = size;
        }
        #endregion constructors
    }

    public class SimCardInfo
    {
        public int Slot { get; }

        public string OperatorName { get; }

        public string Number { get; }

        #region constructor

        /// <summary>
        /// JsonProperty on the parameters lets Newtonsoft.Json bind these JSON keys to the
        /// constructor during deserialization; number may be absent.
        /// </summary>
        public SimCardInfo(
            [Newtonsoft.Json.JsonProperty("slot")] int slot,
            [Newtonsoft.Json.JsonProperty("operatorName")] string operatorName,
            [Newtonsoft.Json.JsonProperty("number")] string number = null)
        {
            this.Slot = slot;
            // Keeps only ASCII letters and digits, then lowercases them, so "Tele 2!" becomes
            // "tele2"; a null operatorName makes Regex.Replace throw ArgumentNullException.
            string tempTrim = Regex.Replace(operatorName, @"[^\da-zA-Z]", string.Empty).ToLower(); // get "megafon" from "Mega Fon" or "mega%fon"
            this.OperatorName = string.IsNullOrEmpty(tempTrim) ? "unknown" : tempTrim;  // "unknown" if tempTrim is empty
            this.Number = number;
        }

        #endregion constructor
    }

    public class IdentifiedFileFingerprint : FileFingerprint
    {
        public string Id { get; set; }

        #region constructors

        public IdentifiedFileFingerprint()
        { }

        #endregion constructors
    }
}
