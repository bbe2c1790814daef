/*
 * Provides a statistics recorder for vector tiles that takes part in request, cache, pool, queue
 * and timing notifications but records nothing. It registers itself with the base factory as the
 * vector tile type, and every override has an empty body, so all events passed to it are
 * discarded.
 */
using System;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class VectorTileMetrics : StatsRecorderFactory
    {
        /// <summary>
        /// Passing TileType.Vector to the base ties this recorder to vector tile requests.
        /// </summary>
        internal VectorTileMetrics()
            : base(TileType.Vector)
        {
        }

        public override void OnRequestWaited(TimeSpan timeout)
        {
        }

        public override void OnRequestStarted()
        {
        }

        public override void OnRequestCompleted()
        {
        }

        public override void OnCacheHit()
        {
        }

        public override void OnCacheMiss()
        {
        }

        public override void OnRequestFailed()
        {
        }

        public override void OnRequestCancelled()
        {
        }

        public override void OnPoolReset()
        {
        }

        public override void OnQueueDelay(TimeSpan timeout)
        {
        }

        public override void OnRenderTime(TimeSpan timeout)
        {
        }

        public override void OnResponseTime(TimeSpan timeout)
        {
        }
    }
}
