/*
 * Declares local logging of text lines, trace listener output and exception details, either for
 * the whole app or per device serial. Each call can run inline or inside a task capped by
 * maxSecondsWork, which defaults to 15.
 */
using App;
using System.Collections.Generic;

namespace PackageAssistant.DI.Interfaces
{
    public interface ILoggingManager
    {
        void WriteLogsLocal(IEnumerable<string> logs);
        void WriteLogLocal(string log);
        void WriteLogLocalForDevice(string deviceSerial, string log, string deviceName = null);
        void WriteLogsLocalInTask(IEnumerable<string> logs, int maxSecondsWork = 15);
        void WriteLogLocalInTask(string log, int maxSecondsWork = 15);
        void WriteLocal(StringTraceListener traceListener, bool inTask = true, int maxSecondsWork = 15);
        void WriteLocal(ExceptionDetails errorInfo, bool inTask = true, int maxSecondsWork = 15);
        /// <summary>
        /// inTask has no default in this overload, so WriteLocal(errorInfo) alone resolves to the
        /// overload with defaults.
        /// </summary>
        void WriteLocal(ExceptionDetails errorInfo, bool inTask, LoggingEventType eventType);
        void WriteLocalForDevice(string deviceSerial, ExceptionDetails errorInfo, string deviceName = null, bool inTask = true, int maxSecondsWork = 15);
        string[] GetAllLogsFilesPath();
        string GetCurrentLogFilePath();
    }
}
