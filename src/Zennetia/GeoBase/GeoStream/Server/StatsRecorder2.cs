using System;
using System.Collections.Generic;
using System.Threading;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Counts and times the tile work of one tile type. Counters are shared by all recorders of the
    /// same tile type and are named "&lt;type&gt;.&lt;counter&gt;"; timings add their milliseconds to
    /// "&lt;counter&gt;.ms".
    /// </summary>
    public class StatsRecorder2
    {
        private static readonly Dictionary<string, long[]> counters = new Dictionary<string, long[]>();

        public StatsRecorder2(TileType tileType)
        {
            TileType = tileType;
        }

        public TileType TileType { get; private set; }

        public static long GetCount(string name)
        {
            lock (counters)
            {
                long[] cell;
                return counters.TryGetValue(name, out cell) ? Interlocked.Read(ref cell[0]) : 0;
            }
        }

        protected void Add(string counter, long amount)
        {
            long[] cell;
            string name = TileType + "." + counter;
            lock (counters)
            {
                if (!counters.TryGetValue(name, out cell))
                    counters[name] = cell = new long[1];
            }
            Interlocked.Add(ref cell[0], amount);
        }

        protected void Time(string counter, TimeSpan time)
        {
            Add(counter, 1);
            Add(counter + ".ms", (long)time.TotalMilliseconds);
        }

        public virtual void RecordInvalidRequest() { Add("InvalidRequests", 1); }
        public virtual void IncrementBadRequests() { Add("BadRequests", 1); }
        public virtual void IncrementErrors() { Add("Errors", 1); }
        public virtual void IncrementRejections() { Add("Rejections", 1); }
        public virtual void IncrementServes(TimeSpan time) { Time("Serves", time); }
        public virtual void IncrementCachedServes(TimeSpan time) { Time("CachedServes", time); }
        public virtual void IncrementExternalTileServes() { Add("ExternalTileServes", 1); }
        public virtual void IncrementWMSSatServes() { Add("WMSSatServes", 1); }
        public virtual void IncrementByteThroughput(int bytes) { Add("Bytes", bytes); }
        public virtual void OnCulled() { Add("Culled", 1); }
        public virtual void OnUpstreamFallback() { Add("UpstreamFallbacks", 1); }
        public virtual void OnFallbackTileGeneratedDirectly() { Add("FallbackTiles", 1); }
        public virtual void OnJobEndWithoutGeneratingResult() { Add("JobsWithoutResult", 1); }
        public virtual void OnJobEndFromOnDemandCache(TimeSpan time) { Time("JobsFromOnDemandCache", time); }
        public virtual void OnJobEndFromSuperTileCache(TimeSpan time) { Time("JobsFromSuperTileCache", time); }
        public virtual void OnJobEndWithSuperTileGenerated(TimeSpan time) { Time("JobsWithSuperTileGenerated", time); }
        public virtual void OnJobEndWithTileGenerated(TimeSpan time) { Time("JobsWithTileGenerated", time); }
        public virtual void SuperTileGenerationTimer(TimeSpan time) { Time("SuperTileGeneration", time); }
        public virtual void ExternalWmsSuperTileGenerationTimer(TimeSpan time) { Time("ExternalWmsSuperTileGeneration", time); }
        public virtual void CountExternalWmsSubTile() { Add("ExternalWmsSubTiles", 1); }
        public virtual void CountSatelliteSubTile() { Add("SatelliteSubTiles", 1); }
        public virtual void CountSatelliteSuperTile() { Add("SatelliteSuperTiles", 1); }
        public virtual void CountSatelliteImageSuperTile() { Add("SatelliteImageSuperTiles", 1); }
    }
}
