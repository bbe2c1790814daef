using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Hooks for the events of tile requests of one tile type; CreateRequestInstance makes the
    /// recorder of one request.
    /// </summary>
    internal abstract class StatsRecorderFactory
    {
        public readonly TileType TileType;

        protected StatsRecorderFactory(TileType tileType)
        {
            TileType = tileType;
        }

        public static StatsRecorder2 CreateRequestInstance(TileType tileType)
        {
            return new StatsRecorder2(tileType);
        }

        public abstract void OnRequestWaited(TimeSpan timeout);
        public abstract void OnRequestStarted();
        public abstract void OnRequestCompleted();
        public abstract void OnCacheHit();
        public abstract void OnCacheMiss();
        public abstract void OnRequestFailed();
        public abstract void OnRequestCancelled();
        public abstract void OnPoolReset();
        public abstract void OnQueueDelay(TimeSpan timeout);
        public abstract void OnRenderTime(TimeSpan timeout);
        public abstract void OnResponseTime(TimeSpan timeout);
    }
}
