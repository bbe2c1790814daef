using System;

namespace Zennetia.GeoBase.Diagnostics
{
    /// <summary>
    /// Writes log lines. A message with arguments is a composite format string; a message
    /// without arguments is written as it is.
    /// </summary>
    public interface ILogger
    {
        void Trace(string format, params object[] args);

        void Debug(string format, params object[] args);

        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(string format, params object[] args);

        void LogException(Exception ex);

        void LogException(Exception ex, string format, params object[] args);
    }
}
