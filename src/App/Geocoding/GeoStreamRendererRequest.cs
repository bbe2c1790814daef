/*
 * Handles tile requests served by a GeoStreamRenderer drawn over a transparent style. The
 * constructor derives the cache path from the renderer's URL file name and CacheId, and puts it
 * under the dataset hash only when the renderer's cache depends on data. The renderer's
 * ExpiresAfter sets both the response max age and the cached tile's expiry. Tiles whose map extent
 * misses the renderer's bounds produce null after a warning.
 */
using System;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class GeoStreamRendererRequest : TileRequest
    {
        private const string FolderSuffix = "GSRenderers";

        private readonly GeoStreamRenderer _geoStreamRenderer;

        internal GeoStreamRendererRequest(
            ITile tile,
            GeoStreamRenderer geoStreamRenderer,
            TileParams tileParams,
            ILogger logger)
            : base(tile, tileParams, logger, MapStyle.TransparentStyle)
        {
            _geoStreamRenderer = geoStreamRenderer;
            // Example: a request path ending "roads.png" with CacheId "v2" gives "roads_v2".
            string combinedName = string.Format("{0}_{1}", RendererName, _geoStreamRenderer.CacheId);

            // Data-dependent renderers get "{style name}/{dataset hash}" in their path, so tiles
            // from different datasets are cached apart. Other renderers share one folder across
            // datasets.
            if (GroupCacheFoldersByLayerType)
                _basePath = _geoStreamRenderer.DataDependentCache
                            ? string.Format("{0}/{1}/{2}", FolderPrefix, DatasetHashNoSlash, combinedName)
                            : string.Format("{0}/{1}", FolderPrefix, combinedName);
            else
                _basePath = _geoStreamRenderer.DataDependentCache
                            ? string.Format("{0}/{1}/{2}", DatasetHashNoSlash, FolderSuffix, combinedName)
                            : string.Format("{0}/{1}", FolderSuffix, combinedName);

            ResponseMaxAge = _geoStreamRenderer.ExpiresAfter;
        }

        protected override string BaseFolder { get { return FolderSuffix; } }

        public override TileRequestType TileRequestType { get { return TileRequestType.GSRenderer; } }

        public override string WorkerPoolId
        {
            get { return TileRequestType.GSRenderer.ToString(); }
        }

        protected override MapType MapType { get { return MapType.LocalMap; } }

        private string RendererName
        {
            // File name of the request URL's path without its extension, e.g. "/tiles/roads.png"
            // gives "roads".
            get { return Path.GetFileNameWithoutExtension(RequestedTile.Request.Url.AbsolutePath); }
        }

        private string DatasetHashNoSlash
        {
            get { return string.Format("{0}/{1}", _style.Name, DatasetHash); }
        }

        protected override SuperTile GetSuperTile()
        {
            // Adding TimeSpan.MaxValue to a DateTime would throw, so that value maps straight to
            // DateTime.MaxValue, meaning no expiry.
            DateTime expiresAfter = _geoStreamRenderer.ExpiresAfter == TimeSpan.MaxValue ?
                DateTime.MaxValue : DateTime.Now + _geoStreamRenderer.ExpiresAfter;

            SuperTile tile = GetSuperTile(parameters: null, wmsLayer: string.Empty,
                renderer: _geoStreamRenderer,
                cacheSettings: new TileCacheSettings
                    {
                        Key = RequestKey,
                        Expiry = expiresAfter,
                        TileRequestType = TileRequestType.GSRenderer,
                        IsSeeding = IsSeedingRequest
                    });

            // Callers get null rather than a tile when the tile lies outside the renderer's
            // bounds.
            if (IsWithinRendererBounds(tile.Map))
                return tile;
            Logger.Warn("Tile {0},{1} at zoom {2} was outside the bounds of the renderer", Parameters.X, Parameters.Y, Parameters.Zoom);
            return null;
        }

        private bool IsWithinRendererBounds(IMap map)
        {
            // A renderer without Bounds is treated as covering every tile.
            if (_geoStreamRenderer.Bounds == null)
                return true;
            // The bounding box spans the map's full pixel extent, from (0,0) to its width and
            // height.
            var thisTile = map.XYtoBoundingBox(0,0, map.Size.Width, map.Size.Height);
            return _geoStreamRenderer.Bounds.Intersects(thisTile);
        }

    }
}
