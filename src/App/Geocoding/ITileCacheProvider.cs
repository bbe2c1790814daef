using System;
using System.Drawing;

namespace App.Geocoding
{
    /// <summary>
    /// A store of map tile images by key. A store can have a parent, the store on disk behind it,
    /// which it passes images on to and asks when it misses.
    /// </summary>
    internal abstract class ITileCacheProvider : IDisposable
    {
        protected ITileCacheProvider _parentCache;

        public abstract void Add(string key, Image image);

        /// <summary>
        /// Adds an image that is good for oldestAllowed; numRetrievals is how many parent levels
        /// also get it (-1 all, 0 none).
        /// </summary>
        public abstract void Add(string key, Image image, int numRetrievals, TimeSpan oldestAllowed);

        /// <summary>
        /// The image stored under the key, or null.
        /// </summary>
        public abstract Image Get(string key);

        public abstract void Clear();

        public ITileCacheProvider DiskTileStore
        {
            get { return _parentCache; }
            set { _parentCache = value; }
        }

        public virtual void Dispose()
        {
            if (_parentCache != null)
                _parentCache.Dispose();
        }
    }
}
