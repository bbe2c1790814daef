using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    /// <summary>
    /// A base map tile drawn over the configured image underlay.
    /// </summary>
    internal class ImageUnderlayTileRequest : TileRequest
    {
        private const string FolderSuffix = "ImageUnderlay";
        private readonly Dictionary<string, float> requestParameters;

        internal ImageUnderlayTileRequest(ITile tile, TileParams tileParams, ILogger logger, MapStyle mapStyle, string styleId)
            : base(tile, tileParams, logger, mapStyle)
        {
            requestParameters = GetRequestParameters();
            string parameters = GetParameterString(requestParameters);
            _basePath = GroupCacheFoldersByLayerType
                ? string.Format("{0}/{1}/{2}{3}/{4}", FolderPrefix, styleId, DatasetHash, parameters, FolderSuffix)
                : string.Format("{0}/{1}{2}/ImageUnderlayTiles", styleId, DatasetHash, parameters);
        }

        protected override string BaseFolder { get { return FolderSuffix; } }

        public override TileRequestType TileRequestType { get { return TileRequestType.ImageUnderlay; } }

        public override string WorkerPoolId { get { return TileRequestType.ImageUnderlay.ToString(); } }

        protected override MapType MapType { get { return MapType.RoadMap; } }

        protected override SuperTile GetSuperTile()
        {
            return GetSuperTile(requestParameters, string.Empty, null, new TileCacheSettings
                {
                    Key = RequestKey,
                    TileRequestType = TileRequestType.ImageUnderlay,
                    IsSeeding = IsSeedingRequest
                });
        }
    }
}
