/*
 * Builds tile requests for imagery drawn from external layers configured on the tile server. The
 * constructor resolves the comma-separated layer ids against Tile.ExternalLayers, derives a cache
 * key and tile type name from the resolved names, and turns each layer into a LayerEntry. Each
 * entry pairs the layer, after any low-zoom substitution, with an ExternalImageryRenderer that
 * fetches its pixels through a tiled or WMS request provider. Subclasses read LayerEntries to
 * build the super tile and use MinNonZeroExpiry, CreateCacheSettings and GetSuperTile2, where an
 * expiry of zero minutes means no limit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers;
using Zennetia.GeoBase.Logging;

namespace App.Geocoding
{
    internal abstract class ExternalTileRequest : TileRequest
    {
        /// <summary>
        /// Each expiry helper in this class reads zero minutes as "no expiry", not as "expire now".
        /// </summary>
        protected const int UnlimitedExpiryMinutes = 0;

        /// <summary>
        /// One entry per resolved layer, in request order; filled in the constructor and read by
        /// subclasses to build the super tile.
        /// </summary>
        protected List<LayerEntry> LayerEntries;
        /// <summary>
        /// Comma-joined names of the resolved layers as requested, before low-zoom substitution;
        /// exposed as TileTypeName.
        /// </summary>
        private readonly string _layersCacheKey;

        internal ExternalTileRequest(ITile tile, TileParams tileParams, ILogger logger, string layerIds, MapStyle style)
            : base(tile, tileParams, logger, style)
        {
            // Unknown ids are dropped here, so the list may be shorter than the id string or even
            // empty.
            var layers = ParseLayerIds(layerIds);

            // TrueForAll is true for an empty list, so a request with no resolved layers also gets
            // the scaled-down parameters.
            if(layers.TrueForAll(p => !p.EnableRetina))
            {
                // When no layer supports retina, the whole request switches to the non-retina
                // parameters, using the same TileParams form that GetLayerRequestContext applies
                // per layer.
                Parameters = new TileParams(Parameters, true);
            }

            _layersCacheKey = CreateLayerCacheKey(layers);
            LayerEntries = GetLayersInfoList(layers);
            // With no layers there is nothing to fetch, so clients get no caching; otherwise the
            // max age is the shortest non-zero client expiry across layers.
            ResponseMaxAge = LayerEntries == null || LayerEntries.Count == 0
                                 ? TimeSpan.Zero
                                 : GetClientExpiry();
        }

        public override TileRequestType TileRequestType
        {
            get { return TileRequestType.External; }
        }

        public override string WorkerPoolId
        {
            get { return TileRequestType.External.ToString(); }
        }

        internal override string TileTypeName
        {
            get { return _layersCacheKey; }
        }

        /// <summary>
        /// Splits on commas without trimming, so " a" and "a" are different ids; duplicate ids
        /// yield duplicate layers, and an unknown id is logged and skipped rather than failing the
        /// request.
        /// </summary>
        private List<ExternalLayer> ParseLayerIds(string layerIds)
        {
            var layers = new List<ExternalLayer>();
            var ids = layerIds.Split(',');

            foreach(var id in ids)
            {
                ExternalLayer layer;
                if(!Tile.ExternalLayers.TryGetValue(id, out layer))
                {
                    Logger.Warn("Unable to resolve external layer: {0}", id);
                    continue;
                }
                layers.Add(layer);
            }

            if(layers.Count == 0)
                Logger.Warn("Unable to resolve any layers supported on this server from requested layer string: {0}", layerIds);

            return layers;
        }

        /// <summary>
        /// Folds one expiry into a running minimum, treating 0 as unlimited: a candidate of 0 keeps
        /// the current value, a current value of 0 takes any non-zero candidate, and otherwise the
        /// smaller wins. For example (30, 0) gives 30, (0, 30) gives 30, (10, 30) gives 10 and (60,
        /// 30) gives 30.
        /// </summary>
        protected int MinNonZeroExpiry(int newMaxAgeCandidate, int currentLowestExpiry)
        {
            if(newMaxAgeCandidate == 0 || (currentLowestExpiry != 0 && newMaxAgeCandidate >= currentLowestExpiry))
                return currentLowestExpiry;

            return newMaxAgeCandidate;
        }

        /// <summary>
        /// Layers with ClientExpiryMinutes 0, 60 and 15 give 15 minutes; if every layer reports 0,
        /// the result is int.MaxValue minutes, in effect unlimited.
        /// </summary>
        protected TimeSpan GetClientExpiry()
        {
            var maxAgeMinutes = 0;

            foreach(var layer in LayerEntries)
            {
                var currentValue = layer.Layer.ClientExpiryMinutes;
                maxAgeMinutes = MinNonZeroExpiry(currentValue, maxAgeMinutes);
            }
            return maxAgeMinutes == 0
                       ? TimeSpan.FromMinutes(int.MaxValue)
                       : TimeSpan.FromMinutes(maxAgeMinutes);
        }

        /// <summary>
        /// maxAge 0 maps to an expiry of DateTime.MaxValue; any other value is counted from now in
        /// UTC and is also stored as the CacheLevel.
        /// </summary>
        protected TileCacheSettings CreateCacheSettings(string cacheKey, int maxAge)
        {
            return new TileCacheSettings
            {
                Key = cacheKey,
                Expiry = maxAge == 0 ? DateTime.MaxValue : DateTime.UtcNow + TimeSpan.FromMinutes(maxAge),
                CacheLevel = maxAge,
                TileRequestType = TileRequestType.External,
                IsSeeding = IsSeedingRequest
            };
        }

        private List<LayerEntry> GetLayersInfoList(List<ExternalLayer> layers)
        {
            // Each layer is resolved on its own, so the entries keep the order of the parsed
            // layers.
            return layers.ConvertAll<LayerEntry>(GetLayerRequestContext);
        }

        /// <summary>
        /// Names are joined in request order, so "a,b" and "b,a" produce different keys.
        /// </summary>
        private string CreateLayerCacheKey(IList<ExternalLayer> layers)
        {
            var layerStrings = new List<string>();
            foreach(var layer in layers)
            {
                layerStrings.Add(layer.Name);
            }
            return String.Join(",", layerStrings.ToArray());
        }

        private int PixelWidthEquivalentTo(TileParams tileParams)
        {
            // Product of zoom, tiles per super tile and tile size, e.g. 4 * 4 * 256 = 4096;
            // TiledLayerUtil turns this width into a zoom level of the external tiled layer.
            return tileParams.Zoom*tileParams.TilesPerSuperTile*tileParams.TileSize;
        }

        protected SuperTile GetSuperTile2(string layerName, ExternalImageryRenderer renderer, string cacheKey, int expiryMinutes)
        {
            try
            {
                // No first argument is passed; the cache settings carry the key and the expiry in
                // minutes.
                return base.GetSuperTile(null, layerName, renderer, CreateCacheSettings(cacheKey, expiryMinutes));
            }
            catch (ExternalImageryFetchException e)
            {
                Logger.LogException(e, "Imagery fetch error");
                // throw; keeps the original stack trace, so callers such as the overlay request
                // can still catch and aggregate the failure.
                throw;
            }
        }

        /// <summary>
        /// Pairs the layer actually fetched, possibly a low-zoom substitute, with the renderer that
        /// fetches and draws it.
        /// </summary>
        protected class LayerEntry
        {
            public ExternalLayer Layer;
            public ExternalImageryRenderer Loader;
        }

        private LayerEntry GetLayerRequestContext(ExternalLayer info)
        {
            var tileParams = Parameters;
            // Follows the substitute chain, taking each hop only while the zoom is at or below the
            // current layer's own MaximumSubstituteZoom, so the chain can be several layers deep.
            while (info.SubstituteLayerForLowZooms != null && tileParams.Zoom <= info.MaximumSubstituteZoom)
            {
                var subLayerInfo = info.SubstituteLayerForLowZooms;
                info = subLayerInfo;
            }

            // Scale down tileParams in layer has retina disabled
            if (!info.EnableRetina)
            {
                tileParams = new TileParams(Parameters, true);
            }

            // A one-off map for the possibly scaled parameters supplies the pixel size and the
            // pixel-to-lat/lon conversion used by both provider kinds.
            var map = SuperTile.GetOneOffMap(tileParams, MapType);

            var isMaxZoom = map.Zoom == map.MaxZoom;
            // With DisplayScale 2, for example, the margin is 100 pixels on each side below max
            // zoom, and none at max zoom.
            var padding = isMaxZoom
                              ? 0
                              : 50*map.DisplayScale; // Make sure we have overlap between what we request and what we want to render

            IImagePartRequestSource requestProvider;
            if (info is TiledLayer)
            {
                var layer = (TiledLayer)info;
                // The tiled layer's zoom comes from the equivalent pixel width, and its corners
                // are the map corners inset by the padding.
                var imagePixelWidth = PixelWidthEquivalentTo(tileParams);
                var zoom = TiledLayerUtil.ZoomLevelWithPixelWidthEquivalentTo(imagePixelWidth, layer.TileSize);
                var topLeft = map.XYtoLatLon(padding, padding);
                var bottomRight = map.XYtoLatLon(map.Size.Width - padding, map.Size.Height - padding);
                requestProvider = new TiledRequestProvider(layer, topLeft, bottomRight, zoom, map.Size, padding);
            }
            else
            {
                // Every layer that is not a TiledLayer is treated as a WMS layer.
                requestProvider = new WmsRequestProvider((WmsLayer)info, map, padding);
            }

            if (info.AuthType == AuthType.Baron)
            {
                // Baron authentication wraps the chosen provider rather than replacing it, so the
                // tiled or WMS provider still generates the requests.
                requestProvider = new BaronImageryFetcher(info, requestProvider);
            }

            // The renderer is named after the resolved layer, which after substitution may differ
            // from the one requested.
            var fetcher = new ExternalImageryFetcher(requestProvider, info, map.Size);
            var fetcherRequest = new ExternalImageryRenderer(info.Name, MapType, fetcher);

            return new LayerEntry
                       {
                           Layer = info,
                           Loader = fetcherRequest
                       };
        }
    }
}
