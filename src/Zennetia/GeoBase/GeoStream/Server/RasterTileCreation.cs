/*
 * Renders map super-tiles and serves the smaller sub-tiles cut from them. The raster path first
 * fills `images` with one full bitmap per basemap layer, through `CreateImages` or, for external
 * imagery, `DoRender`. `GenerateSubTiles` then hands out `SubTile` objects whose delegate crops,
 * quantizes and wraps a piece on demand. Above zoom 1 the render is widened by a border of 50
 * display-scale pixels that labels are kept out of, and cropping skips that border. The vector
 * variant renders a single tile image and returns that same object for its only sub-tile. The
 * external WMS variant also derives its cache expiry from the fetched image's version.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using App.Geocoding;
using Zennetia.GeoBase;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.ImageUtils;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.GeoStream.Server
{

    #region RasterSuperTile

    /// <summary>
    /// Keeps one full-size raster per basemap layer in `images`, and sub-tiles are cut from it
    /// lazily when requested. The `images` entries are locked by both the cropping code and
    /// `Dispose`, so a crop never draws from a disposed bitmap mid-call.
    /// </summary>
    public abstract class RasterSuperTile : SuperTile
    {
        #region Fields
        /// <summary>
        /// Set per layer when that layer's image was found blank and already disposed during
        /// sub-tile generation, so `Dispose` does not dispose it a second time.
        /// </summary>
        private bool[] isMapSharedParts;
        private bool isDisposed;

        internal ImageTile[] images;
        #endregion

        #region Constructors
        protected RasterSuperTile() { }

        protected RasterSuperTile(SuperTileParams superParams, TileCacheSettings cacheSettings)
            : base(superParams, cacheSettings) { }

        protected RasterSuperTile(SuperTileParams superParams, MapType mapType, IMapRenderer renderer, TileCacheSettings cacheSettings)
            : base(superParams, mapType, renderer, cacheSettings) { }
        #endregion

        protected override ITileImage GetBlankTile()
        {
            return new RasterImage(_tileSize, _tileSize);
        }

        /// <summary>
        /// Must run before `CreateImages`, because the clip border and label mask set here decide
        /// the size and content of the rendered images that cropping later offsets into. The
        /// caller's renderer is added first and the mask second.
        /// </summary>
        protected void PrepareForTileMapping(IMapRenderer renderer)
        {
            var renderers = new RendererList();

            if (renderer != null) renderers.Add(renderer);

            if (_zoom != 1)
            {
                renderers.Add(new LabelsMask());
                Map.ClipBorderPixels = 50 * Map.DisplayScale;
            }
            else
            {
                Map.ShouldRenderCopyright = false;
                Map.ClipBorderPixels = 0;
            }

            Map.Renderer = renderers;

            Map.IsTileMapper = true;

            AddStyleParameters();
        }

        #region GenerateSubTiles
        /// <summary>
        /// The array is sized by `GetBasemapLayerCount`, so `images` must already be filled. Blank
        /// layers leave their slots null, and their images are disposed right away.
        /// </summary>
        protected override SubTile[,,] GenerateSubTiles()
        {
            var pieces = new SubTile[numSubTilesX, numSubTilesX, GetBasemapLayerCount()];

            isMapSharedParts = new bool[images.Length];

            for (int i = 0; i < images.Length; ++i)
            {
                if (images[i].IsBlank)
                {
                    lock (images[i].Image)
                    {
                        isMapSharedParts[i] = true;
                        images[i].Image.Dispose();
                    }
                    continue;
                }
                for (int x = 0; x < numSubTilesX; ++x)
                {
                    for (int y = 0; y < numSubTilesX; ++y)
                    {
                        pieces[x, y, i] = new SubTile(x, y, BasemapLayer.GetLayer(i), GetPiecedTileImage);
                    }
                }
            }
            return pieces;
        }

        public override int GetBasemapLayerCount()
        {
            // Reports zero layers once disposed, so callers stop asking for pieces.
            lock (this) return isDisposed ? 0 : images.Length;
        }

        protected override void Dispose(bool disposing)
        {
            // Images are released only on the disposing path, and `isDisposed` is set only there.
            // A finalizer call therefore leaves the flag unchanged and only reaches the base
            // class.
            lock (this)
            {
                if (!isDisposed)
                {
                    if (disposing)
                    {
                        for (int i = 0; i < images.Length; ++i)
                        {
                            if (!isMapSharedParts[i])
                            {
                                lock (images[i].Image)
                                {
                                    images[i].Image.Dispose();
                                }
                            }
                        }
                        isDisposed = true;
                    }
                }
            }
            base.Dispose(disposing);
        }

        ~RasterSuperTile()
        {
            Dispose(false);
        }

        /// <summary>
        /// Crops the sub-tile at column x and row y from the layer's full image, then reduces it to
        /// 8 bpp. `_superTileSize / numSubTilesX` gives the piece size, for example 1024 / 4 = 256.
        /// </summary>
        private ITileImage GetPiecedTileImage(int x, int y, BasemapLayer basemap)
        {
            Bitmap img = null;
            JobScheduler.TimeIt(
                () =>
                {
                    lock(this)
                    {
                        var b = _superTileSize / numSubTilesX;
                        img = BlankImageFactory.CreateBitmap(b, b, PixelFormat.Format32bppArgb);
                        using(var g = Graphics.FromImage(img))
                        {
                            lock(images[basemap.Index].Image)
                            {
                                var pic = images[basemap.Index].Image;
                                if (_zoom == 1)
                                {
                                    g.DrawImage(pic, -x * _tileSize, -y * _tileSize);
                                }
                                else
                                {
                                    // Provide label clip so that strip along each edge is left clear for label masking
                                    g.DrawImageUnscaled(pic, new Point(-(x * _tileSize + _superParams.DisplayScale * 50), -(y * _tileSize + _superParams.DisplayScale * 50)));
                                }
                            }
                        }
                    }
                    // Quantizing runs outside the lock, on the bitmap that was already drawn.
                    img = ImageCompressor.QuantizeTo8bpp(img);
                },
                RecordStats
            );
            return new RasterImage(img);
        }
        #endregion

        #region CreateImages

        /// <summary>
        /// A satellite map, or a style whose OverSample is 0, yields one image from `Map.GetMap()`.
        /// Otherwise the map object is treated as an `ImageProvider`, and each of its tiles is
        /// copied along with its blank flag.
        /// </summary>
        protected void CreateImages(MapStyle style)
        {
            if (Map is SatelliteMap || (style != null && style.OverSample == 0))
            {
                images = new[] { new ImageTile(BlankImageFactory.CreateBitmap(Map.GetMap())) };
            }
            else
            {
                images = ArrayUtils.ConvertAll<ImageTile, ImageTile>((Map.MapObject as ImageProvider).GetTiles(), x => new ImageTile(BlankImageFactory.CreateBitmap(x.Image), x.IsBlank));
            }
        }

        #endregion

        #region Performance

        /// <summary>
        /// Adds external WMS sub-tile counters only when this instance is an
        /// `ExternalWmsSuperTile`, plus a satellite counter if its style used the satellite
        /// parameter.
        /// </summary>
        private void RecordStats(TimeSpan time)
        {
            StatsRecorder.SuperTileGenerationTimer(time);
            var externalTile = this as ExternalWmsSuperTile;
            if (externalTile != null)
            {
                StatsRecorder.CountExternalWmsSubTile();
                if (externalTile.usedSatelliteParameter)
                {
                    StatsRecorder.CountSatelliteSubTile();
                }
            }
        }

        #endregion

        protected class LabelsMask : IMapRenderer // Makes sure no labels are within a certain distance of the border of the image
        {
            public void Render(Graphics graphics, RenderContext rc)
            {
                // The strip width matches the clip border set in `PrepareForTileMapping`. For a
                // 1124-pixel-wide map at scale 1, the right strip starts at 1124 - 50 = 1074.
                var pixels = rc.Map.DisplayScale * 50;
                if (rc.Mode == RenderMode.PreLabelling)
                {
                    rc.Place(0, 0, rc.Map.Size.Width, pixels, 0, 0d, RenderMask.Both); // top
                    rc.Place(0, rc.Map.Size.Height - pixels, rc.Map.Size.Width, pixels, 0, 0d, RenderMask.Both); // bottom
                    rc.Place(0, 0, pixels, rc.Map.Size.Height, 0, 0d, RenderMask.Both); //left
                    rc.Place(rc.Map.Size.Width - pixels, 0, pixels, rc.Map.Size.Height, 0, 0d, RenderMask.Both); // right
                }
            }
            public RenderMode RequiredRendermodes
            {
                get { return RenderMode.PreLabelling; }
            }
        }
    }
    #endregion

    #region LocalMapVectorSuperTile
    /// <summary>
    /// Serves a whole rendered vector tile as its only sub-tile, with no cropping.
    /// </summary>
    public class LocalMapVectorSuperTile : SuperTile
    {
        private ITileImage _tileImage;
        private bool _isDisposed;

        public LocalMapVectorSuperTile(
            SuperTileParams superParams,
            MapType mapType,
            IMapRenderer renderer,
            TileCacheSettings cacheSettings)
            : base(superParams, mapType, renderer, cacheSettings)
        { }

        protected LocalMapVectorSuperTile() { }
        protected LocalMapVectorSuperTile(
            SuperTileParams superParams,
            TileCacheSettings cacheSettings)
            : base(superParams, cacheSettings) { }

        #region SuperTile members
        protected override SubTile[,,] GenerateSubTiles()
        {
            var tiles = new SubTile[1,1,1];
            tiles[0, 0, 0] = new SubTile(0, 0, BasemapLayer.GetLayer(0), GetTile);
            return tiles;
        }

        private void RenderTileImage(MapStyle style)
        {
            // Renders at size 1024 with a 0 border at zoom 1 and a 50 border otherwise, for the
            // layer chosen in the super-tile parameters.
            _tileImage = (Map.MapObject as MapRenderer).RenderTile(1024, _superParams.Zoom == 1 ? 0 : 50, _superParams.LayerIndex);
        }

        /// <summary>
        /// After the tile is rendered, the map and any disposable renderer are released inside the
        /// timed block. Only `_tileImage` is kept afterwards.
        /// </summary>
        protected override void DoRender(MapStyle style)
        {
            AddStyleParameters();
            JobScheduler.TimeIt(delegate
            {
                Map.Style = style;
                RenderTileImage(style);
                Map.Dispose();
                if (_renderer is IDisposable) ((IDisposable) _renderer).Dispose();
            }, RecordStats);
        }

        protected override ITileImage GetBlankTile()
        {
            return new VectorImage();
        }

        public override int GetBasemapLayerCount()
        {
            return 1;
        }

        #endregion SuperTile members

        protected override void Dispose(bool disposing)
        {
            lock(this)
            {
                if(!_isDisposed)
                {
                    if (disposing)
                    {
                        // `GetTile` hands out this same object, so disposing the super-tile also
                        // disposes any image already returned from it.
                        _tileImage.Dispose();
                        _isDisposed = true;
                    }
                }
            }
            base.Dispose(disposing);
        }
        ~LocalMapVectorSuperTile()
        {
            Dispose(false);
        }

        private ITileImage GetTile(int x, int y, BasemapLayer layer)
        {
            return _tileImage;
        }

        #region Performance

        private void RecordStats(TimeSpan time)
        {
            StatsRecorder.SuperTileGenerationTimer(time);
        }
        #endregion
    }
    #endregion
}

namespace App.Geocoding
{
    #region ExternalWmsSuperTile
    /// <summary>
    /// Builds super-tiles from images fetched through an `ExternalImageryRenderer`, and its cache
    /// expiry follows the version of the fetched imagery.
    /// </summary>
    internal class ExternalWmsSuperTile : RasterSuperTile
    {
        #region Constants
        private const string _SAT_PARAM = "satellite";
        #endregion

        #region Fields

        private readonly bool _preRender;
        private readonly int _offsetToRenderer;
        private DateTime _rendererExpiry;

        internal bool usedSatelliteParameter;

        #endregion

        #region Constructors

        public ExternalWmsSuperTile(
            SuperTileParams superParams,
            string fileId,
            IMapRenderer renderer,
            MapType mapType,
            TileCacheSettings cacheSettings,
            bool should_prerender)
            : base(superParams, mapType, renderer, cacheSettings)
        {
            _preRender = should_prerender;
            _rendererExpiry = base.ExpiryTime;
            // The cache level is used as a number of minutes added to the renderer's version time
            // when the expiry is computed.
            _offsetToRenderer = cacheSettings.CacheLevel;
        }

        #endregion

        internal bool   IsBaseZoom { get { return _zoom == 1; } }
        /// <summary>
        /// Starts as the base expiry and is replaced after each render by the renderer version plus
        /// the offset.
        /// </summary>
        internal override DateTime ExpiryTime { get { return _rendererExpiry; } }
        protected override void DoRender(MapStyle style)
        {
            JobScheduler.TimeIt(delegate
            {
                var renderer = (ExternalImageryRenderer)_renderer;
                DateTime rendererVersion;
                // This first fetch sets `_isSatelliteImage` and the version for both branches
                // below.
                renderer.FetchImage(_preRender, out _isSatelliteImage, out rendererVersion);

                Map.Style = style;

                // Road maps are rendered locally through the tile-mapping pipeline, with the
                // fetched imagery reachable through the renderer, and the satellite flag is
                // switched on when the style offers it. Other map types use the fetched image
                // directly as a single layer.
                if (renderer.RendererMapType == MapType.RoadMap)
                {
                    if (Map.Style.HasParameter(_SAT_PARAM))
                    {
                        Map.Style.SetParameter(_SAT_PARAM, true);
                        usedSatelliteParameter = true;
                    }
                    PrepareForTileMapping(renderer);
                    CreateImages(style);
                }
                else
                {
                    if (Map.Style.HasParameter("tileserver"))
                    {
                        Map.Style.SetParameter("tileserver", true);
                    }
                    // The image from this second fetch becomes the only layer, and it also updates
                    // the satellite flag and the version.
                    var image = renderer.FetchImage(_preRender, out _isSatelliteImage, out rendererVersion);

                    images = new[] { new ImageTile(image) };
                }

                // Example: a version time T and a cache level of 30 give an expiry of T plus 30
                // minutes, in UTC.
                _rendererExpiry = rendererVersion.ToUniversalTime() + TimeSpan.FromMinutes(_offsetToRenderer);
            }, RecordRenderStats);
        }

        /// <summary>
        /// Counts super-tiles that set the satellite style parameter apart from those whose fetched
        /// image was satellite imagery.
        /// </summary>
        private void RecordRenderStats(TimeSpan time)
        {
            StatsRecorder.ExternalWmsSuperTileGenerationTimer(time);
            if (usedSatelliteParameter)
            {
                StatsRecorder.CountSatelliteSuperTile();
            }
            if (_isSatelliteImage)
            {
                StatsRecorder.CountSatelliteImageSuperTile();
            }
        }
    }

    #endregion
}
