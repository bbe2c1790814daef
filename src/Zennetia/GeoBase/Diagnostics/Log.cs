using System;

namespace Zennetia.GeoBase.Diagnostics
{
    /// <summary>
    /// The library's general log; its lines go to System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        private static readonly EventLogger Logger = new EventLogger();

        /// <summary>
        /// A logger whose lines start with the given category.
        /// </summary>
        public static ILogger WithCategory(string category)
        {
            return new EventLogger(Logger, () => category);
        }

        public static void Trace(string format, params object[] args)
        {
            Logger.Trace(format, args);
        }

        public static void Debug(string format, params object[] args)
        {
            Logger.Debug(format, args);
        }

        public static void Info(string format, params object[] args)
        {
            Logger.Info(format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            Logger.Warn(format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Logger.Error(format, args);
        }

        public static void LogException(Exception ex)
        {
            Logger.LogException(ex);
        }

        public static void LogException(Exception ex, string format, params object[] args)
        {
            Logger.LogException(ex, format, args);
        }
    }
}
