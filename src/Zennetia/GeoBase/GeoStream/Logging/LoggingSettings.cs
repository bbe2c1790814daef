using System.Configuration;

namespace Zennetia.GeoBase.GeoStream.Logging
{
    /// <summary>
    /// The logging app settings of web.config, each under its own name. The flags are on only
    /// when set to "true"; LogFileMaxSizeMB is 10 when missing or not a number.
    /// </summary>
    internal static class LoggingSettings
    {
        public static bool ExceptionLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("ExceptionLogging"); }
        }

        public static bool GeoStreamLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("GeoStreamLogging"); }
        }

        public static bool VerboseLogging
        {
            get { return GeoStreamSettings.IsConfigKeyTrue("VerboseLogging"); }
        }

        public static int LogFileMaxSizeMB
        {
            get
            {
                int size;
                return int.TryParse(ConfigurationManager.AppSettings["LogFileMaxSizeMB"], out size) ? size : 10;
            }
        }

        /// <summary>
        /// Request log lines are written only when they contain this text; null or empty means all.
        /// </summary>
        public static string RequestLoggingSubstring
        {
            get { return ConfigurationManager.AppSettings["RequestLoggingSubstring"]; }
        }
    }
}
