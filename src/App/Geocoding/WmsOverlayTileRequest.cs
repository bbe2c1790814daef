/*
 * Produces overlay tiles from one or more external layers, stored under a base path built from the
 * requested ids joined with underscores. With a single layer it fetches directly under the request
 * key. With several, it reuses or fetches each layer's super tile under its own key and combines
 * them, tolerating partial failure.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class WmsOverlayTileRequest : ExternalTileRequest
    {
        internal WmsOverlayTileRequest(ITile tile, TileParams tileParams, ILogger logger, string layerIds)
            : base(tile, tileParams, logger, layerIds, null)
        {
            var ids = layerIds.Split(',');
            // Uses the raw requested ids, including any the base class could not resolve.
            _basePath = string.Format("{0}/{1}", FolderPrefix, string.Join("_", ids));
        }

        protected override string BaseFolder
        {
            get { return "WMSOverlay"; }
        }

        protected override MapType MapType
        {
            get { return MapType.MapOverlay; }
        }

        protected override SuperTile GetSuperTile()
        {
            // On this path a fetch error propagates to the caller after GetSuperTile2 logs it.
            if(LayerEntries.Count == 1)
            {
                var single = LayerEntries[0];
                return GetSuperTile2(single.Layer.Name, single.Loader, RequestKey, single.Layer.ExpiryMinutes);
            }

            var superTiles = new List<SuperTile>();
            var lowestExpiry = 0;
            Exception firstError = null;

            foreach(var entry in LayerEntries)
            {
                var expiryMinutes = entry.Layer.ExpiryMinutes;
                lowestExpiry = MinNonZeroExpiry(expiryMinutes, lowestExpiry);
                // A per-layer key lets one layer's super tile be reused by overlay requests that
                // combine it with different layers.
                var layerKey = GetKey(string.Format("{0}/{1}", BaseFolder, entry.Layer.Name));

                try
                {
                    SuperTile superTile;
                    if(!Tile.SuperTileCache.TryGetSuperTile(layerKey, out superTile))
                    {
                        superTile = GetSuperTile2(entry.Layer.Name, entry.Loader, layerKey, expiryMinutes);
                    }
                    superTiles.Add(superTile);
                }
                catch(ExternalImageryFetchException e)
                {
                    var cause = e.InnerException ?? e;
                    // Keeps the first failure cause, but lets a later cause replace it while the
                    // kept one is only a data-unavailable error.
                    if(firstError == null || firstError is ExternalImageryDataUnavailableException)
                    {
                        firstError = cause;
                    }
                    Logger.LogException(e, string.Format("Error fetching imagery for layer {0}", entry.Layer.Name));
                }
            }

            // Also reached when no layers resolved; in that case the inner exception is null.
            if(superTiles.Count == 0)
                throw new ExternalImageryFetchException("Could not retrieve imagery for any requested layers", firstError);

            // A single surviving layer is returned as it is, so in a partial success the failed
            // layers are left out.
            if(superTiles.Count == 1)
                return superTiles[0];

            // The composite is cached under the request key with the lowest non-zero layer expiry,
            // e.g. 0, 30 and 10 minutes give 10.
            return GetSuperTile(CreateCacheSettings(RequestKey, lowestExpiry), superTiles.ToArray());
        }
    }
}
