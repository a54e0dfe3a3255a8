// Stand-in for the adb host and the phone (SharpAdbClient is served by no registry): the types of
// the backup install route (APKs put on the phone through a backup it restores), and the storage
// path pattern of the phone's internal and external storage.
using System;
using System.Collections.Generic;

namespace SharpAdbClient
{
    public interface IApkFile
    {
        string FullFilePath { get; }
        string PackageName { get; }
        string AppLabel { get; }
    }

    public interface IBackupProgressReceiver
    {
        /// <summary>Percent done and the package that comes next (null at the end).</summary>
        void Report(int value, string? packageName);
        void BackupCommandStarted();
        void BackupStarted();
        void BackupIsEnded();
        void Flush(string allData);
    }

    public enum BackupableApkFileErrorType
    {
        NoErrors,
        GetCertificateFailed,
        InstallFailed,
        Canceled
    }

    public interface IBackupableApkInfo
    {
        BackupableApkFileErrorType ErrorType { get; }
        bool HaveAnError { get; }
    }

    internal class BackupableApkInfo : IBackupableApkInfo
    {
        public BackupableApkFileErrorType ErrorType { get; }
        public string Output { get; }
        public bool HaveAnError => ErrorType != BackupableApkFileErrorType.NoErrors;

        public BackupableApkInfo(BackupableApkFileErrorType errorType, string output)
        {
            ErrorType = errorType;
            Output = output;
        }
    }

    public enum BackupExceptionType
    {
        DeviceNotAvailable
    }

    public class BackupException : Exception
    {
        public IDictionary<string, IBackupableApkInfo> BackupableApksInfo { get; }
        public BackupExceptionType BackupExceptionType { get; }

        public BackupException(BackupExceptionType backupExceptionType, IDictionary<string, IBackupableApkInfo> backupableApksInfo, Exception? innerException = null)
            : base($"Backup failed: {backupExceptionType}", innerException)
        {
            BackupExceptionType = backupExceptionType;
            BackupableApksInfo = backupableApksInfo;
        }
    }

    public static class ConstFactory
    {
        public const string InternalStorageHeader = "internal";
        public const string ExternalStorageHeader = "external";

        /// <summary>Matches the storage a phone path lies in: "/storage/emulated/0/" or "/storage/1A2B-3C4D/".</summary>
        public const string RegexStoragePattern = "^(?:(?<" + InternalStorageHeader + ">/storage/emulated/\\d+/)|(?<" + ExternalStorageHeader + ">/storage/[0-9A-F]{4}-[0-9A-F]{4}/))";
    }
}
