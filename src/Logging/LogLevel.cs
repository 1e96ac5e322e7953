namespace Logging
{
    /// <summary>
    /// Levels rise in severity, so a threshold admits itself and every level after it.
    /// </summary>
    internal enum LogLevel
    {
        Info,
        Warning,
        Error
    }
}
