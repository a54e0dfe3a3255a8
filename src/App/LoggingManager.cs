/*
 * Appends timestamped text to one log file per calendar day in a logs folder, and deletes log
 * files not written for over seven days when an instance is built. Each write asks
 * EnsureCurrentLogFile for today's path, which creates the folder and file if they are missing. It
 * then appends to the file while holding the instance lock, so writers sharing this instance do
 * not interleave lines. The public overloads turn trace-listener text or exception details into a
 * string, then either write at once or hand the write to a thread-pool task. Exceptions thrown
 * inside the file writes are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using PackageAssistant.DI.Interfaces;

namespace App
{
    public partial class LoggingManager : ILoggingManager
    {
        private const int maximumLocalHoldingDays = 7;
        private const int maximumOnlineHoldingDays = 14;
        /// <summary>
        /// The lock is per instance, so two LoggingManager objects writing to the same file are not
        /// serialized against each other.
        /// </summary>
        private object lockObject = new object();

        public LoggingManager()
        {

            // Cleanup runs before the folder is created; if the folder does not exist yet,
            // GetFiles throws and the catch ignores it.
            RemoveOutdatedLogsLocal();

            EnsureCurrentLogFile();
        }

        private Version AppRunningVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        private String EnsureCurrentLogFile()
        {
            string filePath = string.Empty;
            try
            {
                // The date goes before the last dot, so "app.log" becomes "app" plus
                // day.month.year plus ".log". A name with no dot gives an index of -1, Insert
                // throws, and the method returns an empty path.
                string fileName = AppPaths.LogFileName.Insert(AppPaths.LogFileName.LastIndexOf('.'), DateTime.Now.ToString("dd.MM.yyyy"));
                FileInfo currentLogFileInfo = new FileInfo(Path.Combine(AppPaths.LogsFolder, fileName));

                if (!currentLogFileInfo.Exists)
                {
                    Directory.CreateDirectory(AppPaths.LogsFolder);
                    currentLogFileInfo.Create().Close();
                }
                return currentLogFileInfo.FullName;
            }
            catch
            {

            }

            // Reached only after an exception, so callers get an empty string; the write methods
            // then fail on that path and swallow the error.
            return filePath;
        }

        private String WriteDate()
        {
            // The timestamp uses DateTime's default formatting, which follows the current culture.
            return $"{DateTime.Now} [Program Version: {AppRunningVersion}] ";
        }

        public void WriteLogsLocal(IEnumerable<string> logs)
        {
            try
            {
                lock (lockObject)
                {
                    string currentLogFilePath = EnsureCurrentLogFile();

                    // Append creates the file if it vanished after the check. FileShare.Read lets
                    // others read the log while it is being written.
                    using (FileStream fStream = new FileStream(currentLogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                    {
                        using (StreamWriter stWriter = new StreamWriter(fStream))
                        {

                            foreach (string log in logs)
                            {
                                // In a batch, the timestamp sits on its own line above each entry,
                                // and a blank line closes the batch.
                                stWriter.WriteLine(WriteDate());
                                stWriter.WriteLine(log);
                            }

                            stWriter.WriteLine();
                        }
                    }
                }

            }
            catch
            {
            }
        }

        public void WriteLogLocal(String log)
        {
            try
            {
                lock (lockObject)
                {
                    string currentLogFilePath = EnsureCurrentLogFile();

                    using (FileStream fStream = new FileStream(currentLogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                    {
                        using (StreamWriter stWriter = new StreamWriter(fStream))
                        {
                            stWriter.WriteLine(WriteDate() + log);
                        }
                    }
                }

            }
            catch
            {
            }
        }

        public void WriteLogLocalForDevice(string deviceSerial, string log, string deviceName = null)
        {
            // A null deviceName concatenates as empty, giving " (serial): log".
            WriteLogLocal(deviceName + " (" + deviceSerial + "): " + log);
        }

        public void WriteLogsLocalInTask(IEnumerable<string> logs, int maxSecondsWork = 15)
        {
            // The token is only checked before the task starts: 15 seconds gives 15000 ms, and a
            // write that has begun is not stopped. The task is not awaited, so the caller returns
            // at once.
            CancellationTokenSource cts = new CancellationTokenSource(maxSecondsWork * 1000);
            Task.Run(() => WriteLogsLocal(logs), cts.Token);
        }

        public void WriteLogLocalInTask(string log, int maxSecondsWork = 15)
        {
            CancellationTokenSource cts = new CancellationTokenSource(maxSecondsWork * 1000);
            Task.Run(() => WriteLogLocal(log), cts.Token);
        }

        public void WriteLogForDeviceInTask(string deviceSerial, string log, string deviceName = null, int maxSecondsWork = 15)
        {
            CancellationTokenSource cts = new CancellationTokenSource(maxSecondsWork * 1000);
            Task.Run(() => WriteLogLocalForDevice(deviceSerial, log, deviceName), cts.Token);
        }

        public void WriteLocal(StringTraceListener traceListener, bool inTask = true, int maxSecondsWork = 15)
        {
            var log = traceListener.GetText();
            if (inTask)
            {
                WriteLogLocalInTask(log, maxSecondsWork);
                return;
            }

            WriteLogLocal(log);
        }

        public void WriteLocal(ExceptionDetails errorInfo, bool inTask = true, int maxSecondsWork = 15)
        {
            var log = errorInfo.GetDetailsAsString();
            if (inTask)
            {
                WriteLogLocalInTask(log, maxSecondsWork);
                return;
            }

            WriteLogLocal(log);
        }

        public void WriteLocalForDevice(string deviceSerial, ExceptionDetails errorInfo, string deviceName = null, bool inTask = true, int maxSecondsWork = 15)
        {
            var log = errorInfo.GetDetailsAsString();
            if (inTask)
            {
                WriteLogForDeviceInTask(deviceSerial, log, deviceName, maxSecondsWork);
                return;
            }

            WriteLogLocalForDevice(deviceSerial, log, deviceName);
        }

        public void WriteLocal(ExceptionDetails errorInfo, bool inTask, LoggingEventType eventType)
        {
            // The event type's name is placed in brackets before the details. This overload always
            // uses the default 15-second limit.
            var log = $"[{eventType}] {errorInfo.GetDetailsAsString()}";
            if (inTask)
            {
                WriteLogLocalInTask(log);
                return;
            }

            WriteLogLocal(log);
        }

        private void RemoveOutdatedLogsLocal()
        {
            try
            {
                // A file last written eight days ago is past the seven-day cutoff and is deleted.
                // If one delete throws, the remaining files are skipped.
                foreach (string logFile in GetAllLogsFilesPath().Where(f => File.GetLastWriteTime(f) < DateTime.Now.AddDays(-maximumLocalHoldingDays)))
                {
                    File.Delete(logFile);
                }
            }
            catch
            {
            }
        }

        public string[] GetAllLogsFilesPath()
        {
            // Unlike the write methods, this throws to the caller when the logs folder is missing.
            return Directory.GetFiles(AppPaths.LogsFolder, AppPaths.LogFilePattern);
        }

        public string GetCurrentLogFilePath()
        {
            return EnsureCurrentLogFile();
        }
    }
}
