using System.Collections;
using System.Collections.Generic;
using System.Text;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.Geocoding.Plugins
{
    /// <summary>
    /// Writes lines through a logger with a fixed list of named values appended to each, as
    /// name=value; list values are joined with commas.
    /// </summary>
    public class LogFactory
    {
        private readonly ILogger _logger;
        private readonly List<Pair<string, object>> _values;

        public LogFactory(ILogger logger, List<Pair<string, object>> values)
        {
            _logger = logger;
            _values = values;
        }

        public void Info(string format, params object[] args)
        {
            var line = new StringBuilder(args == null || args.Length == 0 ? format : string.Format(format, args));
            foreach (var value in _values)
            {
                if (line.Length > 0)
                {
                    line.Append(' ');
                }
                line.Append(value.first).Append('=');
                var list = value.second as IEnumerable;
                if (list != null && !(value.second is string))
                {
                    var items = new List<string>();
                    foreach (var item in list)
                    {
                        items.Add(item == null ? string.Empty : item.ToString());
                    }
                    line.Append(string.Join(",", items.ToArray()));
                }
                else
                {
                    line.Append(value.second);
                }
            }
            _logger.Info(line.ToString());
        }
    }
}
