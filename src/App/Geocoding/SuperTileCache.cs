/*
 * Caches rendered super tiles by key. Long-life tiles (neither traffic nor panel) go into a
 * priority queue, other tiles go into an expiring LRU cache, and a keyed store keeps every added
 * tile for lookup. Adding a long-life tile also queues a background task for it. Lookups drop
 * tiles that report themselves expired, and a discard call evicts one tile, long-life first, then
 * forces a garbage collection. One lock guards all three collections and the sequence counter.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Util;

namespace App.Geocoding
{
    internal class SuperTileCache : ISuperTileCache
    {
        /// <summary>
        /// Holds every added tile regardless of kind and is checked first by lookups; each removal
        /// path through RemoveTile also removes the key here.
        /// </summary>
        private readonly KeyedTileStore<string, SuperTile> _superTiles;
        private readonly ExpiringLruCache<string, SuperTile> _expiringTiles;
        /// <summary>
        /// Each entry pairs an insertion sequence number with the tile; the number breaks ties
        /// between tiles of equal priority.
        /// </summary>
        private readonly PriorityQueue<Pair<int, SuperTile>> _longLifeTiles;
        /// <summary>
        /// Only changed inside the lock in Add, so no two queued pairs get the same number.
        /// </summary>
        private int _sequence;

        private readonly TimeSpan _minimumAge = TimeSpan.FromSeconds(0.0);
        private readonly TimeSpan _maximumAge = TimeSpan.FromMinutes(2.0);
        private readonly int _maxCacheSize = GeoStreamSettings.TrafficSuperTileMaxCacheSize;
        private readonly object _lock = new object();
        private readonly ILogger _log = GeoStreamSettings.GeoStreamLog;

        internal SuperTileCache()
        {
            _superTiles = new KeyedTileStore<string, SuperTile>();
            _expiringTiles = CreateExpiringCache();
            _longLifeTiles =
                new PriorityQueue<Pair<int, SuperTile>>(
                    new Transform<int, Pair<int, SuperTile>, Pair<int, SuperTile>>(CompareByPriority));
        }

        private ExpiringLruCache<string, SuperTile> CreateExpiringCache()
        {
            // The cache gets a zero minimum age, a two-minute maximum age, the configured size
            // limit, a function that returns 1 for every key and tile, and DateTime.Now as its
            // clock.
            return new ExpiringLruCache<string, SuperTile>(_minimumAge,
                                                           _maximumAge,
                                                           _maxCacheSize,
                                                           new Transform<int, string, SuperTile>((key, tile) => 1),
                                                           new Function<DateTime>(() => DateTime.Now));
        }

        /// <summary>
        /// Returns only 0 or 1. With equal priorities it compares sequence numbers: first (3,
        /// priority 5) against second (7, priority 5) gives 0 because 7 &gt;= 3, and the reverse
        /// order gives 1. With different priorities, 0 means the second tile's priority is at least
        /// the first's.
        /// </summary>
        private static int CompareByPriority(Pair<int, SuperTile> first, Pair<int, SuperTile> second)
        {
            if (second.second.Priority == first.second.Priority)
            {
                return second.first >= first.first ? 0 : 1;
            }

            return second.second.Priority >= first.second.Priority ? 0 : 1;
        }

        public void Add(SuperTile superTile)
        {
            // Unrendered tiles are refused with an exception before any collection changes.
            if (!superTile.IsRendered)
            {
                throw new Exception("Tried to add SuperTile to cache that hadn't been rendered");
            }

            string key = superTile.Key;
            // Computed outside the lock because it reads only the tile's own properties.
            bool longLife = IsLongLife(superTile);
            lock (_lock)
            {
                _superTiles.Add(key, superTile);
                if (longLife)
                {
                    _longLifeTiles.Add(new Pair<int, SuperTile>(_sequence++, superTile));
                }
                else
                {
                    _expiringTiles.Add(key, superTile);
                }
            }
            // The background task is queued after the lock is released. If the pool is busy, the
            // tile stays cached and only the failure is logged and counted.
            if (longLife)
            {
                var task = new SuperTileBackgroundTask(superTile);

                try
                {
                    WorkerPool.AddBackgroundTask(task);
                }
                catch (GeoStreamServerBusyException)
                {
                    _log.Error(
                        "SuperTileCache task was rejected due to the background WorkerPool exceeding its maximum permitted queue size.");
                    GeoStreamStatistics.ThreadPoolOverloadException();
                }
            }
        }

        public bool TryGetSuperTile(string key, out SuperTile superTile)
        {
            superTile = null;

            lock (_lock)
            {
                SuperTile result;
                // Falls back to the expiring cache only when the keyed store has no entry for the
                // key.
                if (_superTiles.TryGetValue(key, out result) ||
                    _expiringTiles.TryGetValue(key, out result))
                {
                    if (result.IsExpired)
                    {
                        // Expired tiles are evicted on lookup and reported as missing. RemoveTile
                        // takes the same lock again, which C# allows on the owning thread.
                        RemoveTile(result);
                        return false;
                    }

                    superTile = result;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes the tile only from the long-life queue and leaves its keyed-store entry, so
        /// TryGetSuperTile can still return it.
        /// </summary>
        public void SoftRemove(SuperTile superTile)
        {
            lock (_lock)
            {
                _longLifeTiles.Remove(tuple => tuple.second == superTile);
            }
        }

        private void RemoveTile(SuperTile superTile)
        {
            lock (_lock)
            {
                // If this SuperTile is a LongLife it won't be in the expiring cache
                if (IsLongLife(superTile))
                {
                    SoftRemove(superTile);
                }
                else
                {
                    // A non-long-life tile is removed from the expiring cache by its key.
                    _expiringTiles.Remove(superTile.Key);
                }

                _superTiles.Remove(superTile.Key);
            }
        }

        public bool DiscardOneSuperTile()
        {
            if (DiscardCandidate())
            {
                // Runs only after a tile was actually evicted, so the freed memory is reclaimed
                // before returning true.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                return true;
            }

            return false;
        }

        private bool DiscardCandidate()
        {
            SuperTile candidate = null;

            lock (_lock)
            {
                // Long-life tiles are discarded first; the expiring cache is asked for a candidate
                // only when the queue is empty.
                if (_longLifeTiles.Count > 0)
                {
                    candidate = _longLifeTiles.Take().second;
                }
                else
                {
                    candidate = _expiringTiles.GetLeastRelevant();
                }

                if (candidate != null)
                {
                    // Take has already dequeued a long-life candidate, so the queue removal inside
                    // RemoveTile finds nothing more. The remaining work is dropping the key from
                    // the keyed store.
                    RemoveTile(candidate);
                }
            }

            return candidate != null;
        }

        private bool IsLongLife(SuperTile superTile)
        {
            return superTile.RequestType != TileRequestType.Traffic && !superTile.IsPanel;
        }
    }
}
