using System;
using Zennetia.GeoBase.Repositories;

namespace App.Geocoding
{
    /// <summary>
    /// Fetches the map tiles of a GeoStreamRepository into its tile store, with at most
    /// maxParallelFetches requests at a time and requestSize tiles per request.
    /// </summary>
    internal class TileFetcher : IDisposable
    {
        private readonly GeoStreamRepository repository;
        private readonly ITileCacheProvider cache;
        private readonly int maxParallelFetches;
        private readonly int requestSize;
        private bool disposed;

        public TileFetcher(GeoStreamRepository repository, ITileCacheProvider cache, int maxParallelFetches, int requestSize)
        {
            this.repository = repository;
            this.cache = cache;
            this.maxParallelFetches = maxParallelFetches;
            this.requestSize = requestSize;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
