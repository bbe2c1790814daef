using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.GeoStream.Server;

namespace App.Geocoding
{
    /// <summary>
    /// A tile of the traffic overlay: a transparent overlay that is rendered again every few minutes.
    /// </summary>
    internal class TrafficTileRequest : TileRequest
    {
        private const string FolderSuffix = "Traffic";
        private static readonly TimeSpan TrafficExpiry = TimeSpan.FromMinutes(2);

        internal TrafficTileRequest(ITile tile, TileParams tileParams, ILogger logger)
            : base(tile, tileParams, logger, MapStyle.TransparentStyle)
        {
            _basePath = GroupCacheFoldersByLayerType
                ? string.Format("{0}/{1}/{2}", FolderPrefix, DatasetHash, FolderSuffix)
                : string.Format("{0}/TrafficTiles", DatasetHash);
            ResponseMaxAge = TrafficExpiry;
        }

        protected override string BaseFolder { get { return FolderSuffix; } }

        public override TileRequestType TileRequestType { get { return TileRequestType.Traffic; } }

        public override string WorkerPoolId { get { return TileRequestType.Traffic.ToString(); } }

        protected override MapType MapType { get { return MapType.MapOverlay; } }

        protected override SuperTile GetSuperTile()
        {
            return GetSuperTile(null, string.Empty, null, new TileCacheSettings
                {
                    Key = RequestKey,
                    Expiry = DateTime.UtcNow + TrafficExpiry,
                    TileRequestType = TileRequestType.Traffic,
                    IsSeeding = IsSeedingRequest
                });
        }
    }
}
