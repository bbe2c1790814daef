using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Gathers up the stats for a given Timestamp in the queue, so they are available for adding to new mobiles later
    /// as well as writing to the files/database
    /// </summary>
    public class StatsToBeWritten
    {
        public Dictionary<string, double> Stats; // This is member rather than auto property mainly for external data mining speed.
        public DateTime Timestamp;
        public bool HasArtificialTimestamp;

        internal StatsToBeWritten(Dictionary<string, double> stats, DateTime timestamp, bool hasArtificialTimestamp)
        {
            this.Stats = stats;
            Timestamp = timestamp;
            HasArtificialTimestamp = hasArtificialTimestamp;
        }
    }
}
