using System;
using System.Drawing;
using App.Geocoding;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A block of tiles rendered in one go and cut into SubTiles, one plane per basemap layer.
    /// Sub tiles are generated when first asked for and then written to the tile cache.
    /// </summary>
    public abstract class SuperTile : IDisposable
    {
        protected int _tileSize;
        protected int _zoom;
        protected int _superTileSize;
        protected int numSubTilesX;
        protected SuperTileParams _superParams;
        protected IMapRenderer _renderer;
        protected bool _isSatelliteImage;
        protected readonly TileCacheSettings _cacheSettings;
        private SubTile[,,] subTiles;
        private bool isRendered;
        private bool disposed;

        protected SuperTile()
        {
            _cacheSettings = new TileCacheSettings();
        }

        protected SuperTile(SuperTileParams superParams, TileCacheSettings cacheSettings)
        {
            _superParams = superParams;
            _cacheSettings = cacheSettings ?? new TileCacheSettings();
            if (superParams != null)
            {
                _tileSize = superParams.TileSize;
                _zoom = superParams.Zoom;
                numSubTilesX = superParams.TilesPerSuperTile;
                _superTileSize = superParams.SuperTileSize;
            }
        }

        protected SuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
            : this(superParams, cacheSettings)
        {
            _renderer = renderer;
            Map = CreateMap(superParams, mapType);
        }

        /// <summary>
        /// The map the super tile renders; null for tiles made from other super tiles.
        /// </summary>
        protected internal Map Map { get; private set; }

        internal StatsRecorder2 StatsRecorder { get; set; }

        internal SuperTileParams Params
        {
            get { return _superParams; }
        }

        internal int SubTilesAcross
        {
            get { return numSubTilesX; }
        }

        public string Key
        {
            get { return _cacheSettings.Key; }
        }

        public string superTileKey
        {
            get { return Key; }
        }

        public TileRequestType RequestType
        {
            get { return _cacheSettings.TileRequestType; }
        }

        public bool IsRendered
        {
            get { return isRendered; }
        }

        public DateTime RenderTime { get; private set; }

        internal virtual DateTime ExpiryTime
        {
            get { return _cacheSettings.Expiry; }
        }

        public bool IsExpired
        {
            get { return DateTime.UtcNow >= ExpiryTime; }
        }

        /// <summary>
        /// Eviction order of long-life super tiles: tiles of lower zoom cover more of the world and are kept longer.
        /// </summary>
        public int Priority
        {
            get { return -_zoom; }
        }

        /// <summary>
        /// A panel is a one-piece tile (a single sub tile) that is not worth keeping for long.
        /// </summary>
        public virtual bool IsPanel
        {
            get { return false; }
        }

        public bool HadFallback { get; protected set; }

        public void Render(MapStyle style)
        {
            if (Map != null)
                Map.Style = style;
            DoRender(style);
            subTiles = GenerateSubTiles();
            RenderTime = DateTime.UtcNow;
            isRendered = true;
        }

        protected abstract void DoRender(MapStyle style);

        protected abstract SubTile[,,] GenerateSubTiles();

        protected abstract ITileImage GetBlankTile();

        public abstract int GetBasemapLayerCount();

        /// <summary>
        /// Marks the map as rendered for tiles: on the style, the "tileserver" parameter when it has one.
        /// </summary>
        protected void AddStyleParameters()
        {
            if (Map != null && Map.Style != null && Map.Style.HasParameter("tileserver"))
                Map.Style.SetParameter("tileserver", true);
        }

        public ITileImage GetTile(int x, int y, out bool generated)
        {
            return GetTile(x, y, BasemapLayer.GetLayer(0), out generated);
        }

        /// <summary>
        /// The tile at (x, y) of the layer; a layer or position with no sub tile gives a blank tile.
        /// generated tells whether the image had to be cut now (it is then also put in the tile cache).
        /// </summary>
        public ITileImage GetTile(int x, int y, BasemapLayer layer, out bool generated)
        {
            generated = false;
            SubTile subTile = null;
            lock (this)
            {
                if (!isRendered)
                    throw new InvalidOperationException("SuperTile has not been rendered");
                if (subTiles != null && x >= 0 && y >= 0 && x < subTiles.GetLength(0) && y < subTiles.GetLength(1)
                    && layer.Index < subTiles.GetLength(2) && layer.Index < GetBasemapLayerCount())
                {
                    subTile = subTiles[x, y, layer.Index];
                }
            }
            if (subTile == null)
                return GetBlankTile();

            generated = !subTile.HasImage;
            ITileImage image = subTile.Image;
            if (generated && !subTile.HasPersistentCacheEntry)
            {
                subTile.HasPersistentCacheEntry = true;
                Tile.AddTileToCacheWithSource(Key, x, y, layer, ExpiryTime, image, _cacheSettings.IsSeeding, image is VectorImage);
            }
            return image;
        }

        /// <summary>
        /// A map over the super tile that holds the given tile, sized to the super tile.
        /// </summary>
        public static Map GetOneOffMap(TileParams tileParams, MapType mapType)
        {
            return CreateMap(new SuperTileParams(tileParams), mapType);
        }

        private static Map CreateMap(SuperTileParams superParams, MapType mapType)
        {
            var size = new Size(superParams.SuperTileSize, superParams.SuperTileSize);
            var renderer = new MapRenderer(new MapOptions
            {
                Center = superParams.BoundingBox.Center,
                Size = size,
                TileSize = superParams.TileSize,
                TilesPerSuperTile = superParams.TilesPerSuperTile,
                Zooms = new[] { superParams.Zoom },
                DisplayScale = superParams.DisplayScale
            });
            var map = new Map(size, renderer, superParams.DisplayScale);
            map.ZoomToBoundingBox(superParams.BoundingBox, 0);
            renderer.Map = map;
            return map;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;
            disposed = true;
            if (disposing && Map != null)
                Map.Dispose();
        }
    }
}
