/*
 * Describes a base map tile request. The constructor builds the tile's cache path from the style,
 * dataset hash and a parameter string. Rendering goes through the shared GetSuperTile with those
 * same parameters, no renderer, and cache settings marked as GBMap.
 */
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    internal class BaseMapRequest : TileRequest
    {
        private const string FolderSuffix = "BaseMap";

        protected Dictionary<string, float> RequestParameters;

        internal BaseMapRequest(ITile tile, TileParams tileParams, ILogger logger, MapStyle mapStyle)
            : base(tile, tileParams, logger, mapStyle)
        {
            // This must run before the path is built, because both path layouts embed
            // GetParameterString(RequestParameters).
            RequestParameters = GetRequestParameters();

            // Grouped layout is "{FolderPrefix}/{style path}/{hash}{params}/BaseMap". Otherwise it
            // is "{style path}/{hash}{params}/GBMapTiles".
            if (GroupCacheFoldersByLayerType)
                _basePath = string.Format("{0}/{1}/{2}{3}/{4}", FolderPrefix, _style.Path, DatasetHash,
                GetParameterString(RequestParameters), FolderSuffix);
            else _basePath = string.Format("{0}/{1}{2}/GBMapTiles", _style.Path, DatasetHash,
                GetParameterString(RequestParameters));
        }

        protected override string BaseFolder { get { return FolderSuffix; } }

        public override TileRequestType TileRequestType { get { return TileRequestType.GBMap; } }

        /// <summary>
        /// The pool id is the enum name, so every base map request shares the "GBMap" worker pool.
        /// </summary>
        public override string WorkerPoolId { get { return TileRequestType.GBMap.ToString(); } }

        protected override MapType MapType { get { return MapType.LocalMap; } }

        protected override SuperTile GetSuperTile()
        {
            // Expiry is not set here, so it keeps the TileCacheSettings default of
            // DateTime.MaxValue.
            return GetSuperTile(RequestParameters, string.Empty, renderer: null,
                cacheSettings: new TileCacheSettings
                    {
                        Key = RequestKey,
                        TileRequestType = TileRequestType.GBMap,
                        IsSeeding = IsSeedingRequest
                    });
        }
    }
}
