/*
 * Handles a request for a single WMS underlay layer. The cache path is built from the style,
 * dataset hash and layer name. Tiles come from GetSuperTile2 using that layer's loader and expiry
 * minutes. When a fallback image is needed, it renders a base map for the same tile instead.
 */
using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class WmsUnderlayRequest : ExternalTileRequest
    {
        private const string WMSUnderlayFolder = "WMSUnderlay";

        internal WmsUnderlayRequest(
            ITile tile,
            TileParams tileParams,
            ILogger logger,
            string requesterIpAddress,
            MapStyle mapStyle)
            : base(tile, tileParams, logger, requesterIpAddress, mapStyle)
        {
            // Everything below reads LayerEntries[0], so more than one layer is refused with
            // status 400.
            if (LayerEntries.Count > 1)
                throw new TileRequestException(400, "Only one underlay layer can be specified per request");

            // Grouped layout is "{FolderPrefix}/{style path}/{hash}/{layer}". Otherwise it is
            // "{style path}/{hash}/WMSUnderlay/{layer}".
            if (GroupCacheFoldersByLayerType)
                _basePath = string.Format("{0}/{1}/{2}/{3}",
                    FolderPrefix, _style.Path, DatasetHash, LayerEntries[0].Layer.Name);
            else
                _basePath = string.Format("{0}/{1}/{2}/{3}",
                    _style.Path, DatasetHash, WMSUnderlayFolder, LayerEntries[0].Layer.Name);
        }

        protected override string BaseFolder
        {
            get { return string.Format("{0}/{1}", WMSUnderlayFolder, LayerEntries[0].Layer.Name); }
        }

        protected override MapType MapType { get { return MapType.LocalMap; } }

        protected override SuperTile GetSuperTile()
        {
            LayerEntry rowData = LayerEntries[0];
            return GetSuperTile2(rowData.Layer.Name, rowData.Loader, RequestKey, rowData.Layer.ExpiryMinutes);
        }

        internal override Func<ITileImage> FallbackImageFactory
        {
            get
            {
                // The base map request is built only when the factory is invoked. It reuses this
                // request's tile, parameters, logger and style, and shares its ThreadRepository.
                return () =>
                {
                    BaseMapRequest baseMapRequest = new BaseMapRequest(RequestedTile, Parameters, Logger, _style)
                    {
                        ThreadRepository = ThreadRepository
                    };

                    return baseMapRequest.GenerateTileImage();
                };
            }
        }
    }
}
