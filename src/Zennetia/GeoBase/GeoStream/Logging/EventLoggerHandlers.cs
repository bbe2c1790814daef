using System;
using System.IO;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Logging;

namespace Zennetia.GeoBase.GeoStream.Logging
{
    /// <summary>
    /// The default handlers. With GeoStreamLogging each GeoStream logger writes to its own file
    /// in the Logs directory (Trace and Debug lines only with VerboseLogging, request lines only
    /// when they contain RequestLoggingSubstring); with ExceptionLogging every logged exception
    /// also goes to Exceptions.log. A file over LogFileMaxSizeMB is moved to name.old.log.
    /// With neither setting the loggers keep writing to System.Diagnostics.Trace.
    /// </summary>
    internal class EventLoggerHandlers : AbstractEventLoggerHandlers
    {
        private static readonly object FileLock = new object();

        public override void Setup()
        {
            bool geoStreamLogging = LoggingSettings.GeoStreamLogging;
            bool exceptionLogging = LoggingSettings.ExceptionLogging;
            if (!geoStreamLogging && !exceptionLogging)
            {
                return;
            }
            string directory = GeoStreamSettings.LogsDirectory;
            Directory.CreateDirectory(directory);
            long maxSize = LoggingSettings.LogFileMaxSizeMB * 1024L * 1024L;
            LogLevel minimum = LoggingSettings.VerboseLogging ? LogLevel.Trace : LogLevel.Info;
            string requestFilter = LoggingSettings.RequestLoggingSubstring;

            Action<EventLogger, string, string> attach = (logger, name, filter) =>
                logger.Written += (level, message, ex) =>
                {
                    if (geoStreamLogging && level >= minimum && (string.IsNullOrEmpty(filter) || message.Contains(filter)))
                    {
                        Append(Path.Combine(directory, name + ".log"), maxSize, level, message);
                    }
                    if (exceptionLogging && ex != null)
                    {
                        Append(Path.Combine(directory, "Exceptions.log"), maxSize, level, message);
                    }
                };
            attach(GeoStreamSettings.GeoStreamLog, "GeoStream", null);
            attach(GeoStreamSettings.FailedGeoCodeLogger, "FailedGeoCodes", null);
            attach(GeoStreamSettings.WMSLogger, "WMS", null);
            attach(GeoStreamSettings.GeocodingLogger, "Geocoding", null);
            attach(GeoStreamSettings.RequestLogger, "Requests", requestFilter);
            attach(GeoStreamSettings.LiveStatsLogger, "LiveStats", null);
        }

        private static void Append(string path, long maxSize, LogLevel level, string message)
        {
            lock (FileLock)
            {
                var file = new FileInfo(path);
                if (maxSize > 0 && file.Exists && file.Length > maxSize)
                {
                    string old = Path.ChangeExtension(path, ".old.log");
                    File.Delete(old);
                    File.Move(path, old);
                }
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
