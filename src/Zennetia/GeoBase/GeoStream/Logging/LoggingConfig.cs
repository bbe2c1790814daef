namespace Zennetia.GeoBase.GeoStream.Logging
{
    /// <summary>
    /// The logging settings handed to an event logger handlers plugin.
    /// </summary>
    public class LoggingConfig
    {
        public bool ExceptionLogging { get; set; }

        public bool GeoStreamLogging { get; set; }

        public int LogFileMaxSizeMB { get; set; }

        public string LogsDirectory { get; set; }

        public string RequestLoggingSubstring { get; set; }

        public bool VerboseLogging { get; set; }
    }
}
