/*
 * Adapts the base map tile request to vector basemaps by overriding two properties with constants;
 * the constructor passes all its arguments unchanged to BaseMapRequest.
 */
namespace App.Geocoding
{
    using System.Collections.Concurrent;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Diagnostics;
    using Zennetia.GeoBase.GeoStream;
    using Zennetia.GeoBase.GeoStream.Server;
    using Zennetia.Utility.Collections;

    internal class VectorBasemapTileRequest : BaseMapRequest
    {
        public VectorBasemapTileRequest( ITile tile, TileParams tileParams, ILogger logger, MapStyle mapStyle )
            : base( tile, tileParams, logger, mapStyle ) { }

        /// <summary>
        /// Constant, so every instance returns the same folder whatever its tile, parameters or
        /// style.
        /// </summary>
        protected override string BaseFolder
        {
            get { return "VectorBaseMap"; }
        }

        public override TileRequestType TileRequestType
        {
            get { return TileRequestType.VectorGBMap; }
        }
    }
}
