using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Geocoding.Plugins;
using Zennetia.GeoBase.Logging;

namespace Zennetia.GeoBase.Diagnostics
{
    /// <summary>
    /// A logger that hands each line to the handlers of its Written event, or to
    /// System.Diagnostics.Trace while it has none. A logger made from another one writes
    /// through it, with its prefix in front of the line.
    /// </summary>
    public class EventLogger : ILogger
    {
        private readonly EventLogger _parent;
        private readonly Func<string> _prefix;

        public EventLogger()
        {
        }

        internal EventLogger(EventLogger parent, Func<string> prefix)
        {
            _parent = parent;
            _prefix = prefix;
        }

        /// <summary>
        /// Raised for every line with its level, its text and the exception logged, if any.
        /// </summary>
        public event Action<LogLevel, string, Exception> Written;

        /// <summary>
        /// A logger for one request: its lines start with the request id and the request text.
        /// </summary>
        public ILogger WithRequest(string requestId, RequestStringDelegate requestString)
        {
            string text = null;
            return new EventLogger(this, () => requestId + " " + (text ?? (text = requestString())));
        }

        /// <summary>
        /// A writer that appends the given named values to each line.
        /// </summary>
        public LogFactory GetLogFactory(List<Pair<string, object>> values)
        {
            return new LogFactory(this, values);
        }

        public void Trace(string format, params object[] args)
        {
            Write(LogLevel.Trace, null, format, args);
        }

        public void Debug(string format, params object[] args)
        {
            Write(LogLevel.Debug, null, format, args);
        }

        public void Info(string format, params object[] args)
        {
            Write(LogLevel.Info, null, format, args);
        }

        public void Warn(string format, params object[] args)
        {
            Write(LogLevel.Warn, null, format, args);
        }

        public void Error(string format, params object[] args)
        {
            Write(LogLevel.Error, null, format, args);
        }

        public void LogException(Exception ex)
        {
            Write(LogLevel.Error, ex, null, null);
        }

        public void LogException(Exception ex, string format, params object[] args)
        {
            Write(LogLevel.Error, ex, format, args);
        }

        private void Write(LogLevel level, Exception ex, string format, object[] args)
        {
            string message = format == null ? string.Empty
                : args == null || args.Length == 0 ? format : string.Format(format, args);
            if (ex != null)
            {
                message = message.Length == 0 ? ex.ToString() : message + Environment.NewLine + ex;
            }
            Emit(level, message, ex);
        }

        private void Emit(LogLevel level, string message, Exception ex)
        {
            if (_parent != null)
            {
                _parent.Emit(level, "[" + _prefix() + "] " + message, ex);
                return;
            }
            var handlers = Written;
            if (handlers != null)
            {
                handlers(level, message, ex);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(message, level.ToString());
            }
        }
    }
}
