using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The server-wide counters of the GeoStream server, summed since start. Per-request tile
    /// figures go to StatsRecorder2 instead.
    /// </summary>
    internal static class GeoStreamStatistics
    {
        static readonly object sLock = new object();
        static readonly Dictionary<string, double> sCounters = new Dictionary<string, double>();

        static void Add(string name, double value)
        {
            lock (sLock)
            {
                double current;
                sCounters.TryGetValue(name, out current);
                sCounters[name] = current + value;
            }
        }

        static void Set(string name, double value)
        {
            lock (sLock)
            {
                sCounters[name] = value;
            }
        }

        public static void AddGeocodeRuntime(TimeSpan duration)
        {
            Add("Geocodes", 1);
            Add("GeocodeRuntimeMs", duration.TotalMilliseconds);
        }

        public static void AddRGCJSONRuntime()
        {
            Add("ReverseGeocodes", 1);
        }

        public static void DataQueryPerformed()
        {
            Add("DataQueries", 1);
        }

        public static void IncrementBadRequests()
        {
            Add("BadRequests", 1);
        }

        public static void IncrementCacheReadErrors()
        {
            Add("CacheReadErrors", 1);
        }

        public static void IncrementCacheWriteErrors()
        {
            Add("CacheWriteErrors", 1);
        }

        public static void RecordInvalidRequest()
        {
            Add("InvalidRequests", 1);
        }

        public static void ThreadPoolOverloadException()
        {
            Add("ThreadPoolOverloads", 1);
        }

        /// <summary>
        /// Counts a cached tile that seeding, not a client, generated.
        /// </summary>
        public static void IncrementSeededTiles(TileGenerationSource source)
        {
            Add("SeededTiles" + source, 1);
        }

        public static void RecordTaskDequeued(string workerPoolName, TimeSpan timeSpentInQueue)
        {
            Add(workerPoolName + "TasksDequeued", 1);
            Add(workerPoolName + "QueueTimeMs", timeSpentInQueue.TotalMilliseconds);
        }

        /// <summary>
        /// Keeps the latest utilization sample of the pool.
        /// </summary>
        public static void RecordUtilizationSampled(string workerPoolName, double utilizationPercentage)
        {
            Set(workerPoolName + "Utilization", utilizationPercentage);
        }
    }
}
