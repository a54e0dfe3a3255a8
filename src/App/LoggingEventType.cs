namespace App
{
    /// <summary>
    /// The part of the program a log record comes from.
    /// </summary>
    public enum LoggingEventType
    {
        LocalLogFilesManager,
    }
}
