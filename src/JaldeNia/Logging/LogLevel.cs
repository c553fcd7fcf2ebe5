namespace JaldeNia.Logging
{
    /// <summary>
    /// Severity of a log record, written beside its message.
    /// </summary>
    internal enum LogLevel
    {
        Error
    }
}
