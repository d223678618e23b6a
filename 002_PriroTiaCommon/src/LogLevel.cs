namespace PriroTia.Common
{
    /// <summary>
    /// Severity of a log entry. The name also picks the log file, e.g. Error goes to Error.log.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Message,
        Error,
    }
}
