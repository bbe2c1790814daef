using System;
using System.Web;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Time slots of the statistics store: a day is 288 five-minute slots, kept in two-hour blocks
    /// and collated into day records.
    /// </summary>
    internal static class Statistics
    {
        /// <summary>
        /// Length of a stored block, in minutes.
        /// </summary>
        internal enum Collation
        {
            TwoHourCollation = 120,
            DayCollation = 1440
        }

        /// <summary>
        /// Days older than this are read from collated day records.
        /// </summary>
        internal static readonly TimeSpan ThriceDaysOld = TimeSpan.FromDays(3);

        [ThreadStatic]
        static HttpRequest sCurrentRequest;

        /// <summary>
        /// The request being served on this thread.
        /// </summary>
        internal static HttpRequest CurrentRequest
        {
            get { return sCurrentRequest; }
            set { sCurrentRequest = value; }
        }

        /// <summary>
        /// The five-minute slot of the day that the time falls in (0 to 287).
        /// </summary>
        internal static int CalcTotalMinutes(DateTime time)
        {
            return (int)time.TimeOfDay.TotalMinutes / 5;
        }

        /// <summary>
        /// "*", "All" and "Aggregated" ask for the data of every server together.
        /// </summary>
        internal static bool HasAggregatedRequestFlag(string server)
        {
            return server == "*" || string.Equals(server, "All", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, "Aggregated", StringComparison.OrdinalIgnoreCase);
        }

        internal static StatBlock GetEmptyBlock(DateTime time)
        {
            return new StatBlock { Time = time };
        }
    }
}
