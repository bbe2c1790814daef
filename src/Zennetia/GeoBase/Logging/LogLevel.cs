namespace Zennetia.GeoBase.Logging
{
    /// <summary>
    /// The level of a log line, from the most verbose up.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error
    }
}
