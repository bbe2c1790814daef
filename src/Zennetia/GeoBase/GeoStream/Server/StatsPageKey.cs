using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Names one stored block of statistics: the block of the given collation that holds a time,
    /// for one server (null for this server).
    /// </summary>
    internal class StatsPageKey
    {
        public readonly DateTime Time;
        public readonly Statistics.Collation Collation;
        public string Server;

        public StatsPageKey(DateTime time, Statistics.Collation collation)
        {
            var minutes = (int)time.TimeOfDay.TotalMinutes / (int)collation * (int)collation;
            Time = time.Date.AddMinutes(minutes);
            Collation = collation;
        }

        /// <summary>
        /// The block's name without the server, e.g. "20240131-1200-120".
        /// </summary>
        public string Name
        {
            get { return string.Format("{0:yyyyMMdd-HHmm}-{1}", Time, (int)Collation); }
        }

        public override bool Equals(object obj)
        {
            var other = obj as StatsPageKey;
            return other != null && other.Time == Time && other.Collation == Collation && other.Server == Server;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode() ^ (Server ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Server == null ? Name : Name + "_" + Server;
        }
    }
}
