using System;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The super tile (block of TilesPerSuperTile x TilesPerSuperTile tiles) that holds a tile.
    /// </summary>
    public class SuperTileParams
    {
        public SuperTileParams(TileParams tileParams)
        {
            TileSize = tileParams.TileSize;
            TilesPerSuperTile = tileParams.TilesPerSuperTile;
            SuperX = tileParams.X / TilesPerSuperTile;
            SuperY = tileParams.Y / TilesPerSuperTile;
            Zoom = tileParams.Zoom;
            DisplayScale = tileParams.DisplayScale;
            LayerIndex = tileParams.LayerIndex;
            IsVectorTile = tileParams.IsVectorTile;
            BoundingBox = GetBounds(SuperX, SuperY, Zoom);
        }

        public int SuperX { get; private set; }
        public int SuperY { get; private set; }
        public int Zoom { get; private set; }
        public int TileSize { get; private set; }
        public int TilesPerSuperTile { get; private set; }
        public int DisplayScale { get; private set; }
        public int LayerIndex { get; private set; }
        public bool IsVectorTile { get; private set; }
        public BoundingBox BoundingBox { get; private set; }

        /// <summary>
        /// Edge length of the super tile in pixels.
        /// </summary>
        public int SuperTileSize
        {
            get { return TileSize * TilesPerSuperTile; }
        }

        /// <summary>
        /// The Web Mercator area of super tile (superX, superY) in a world of zoom x zoom super tiles.
        /// </summary>
        public static BoundingBox GetBounds(int superX, int superY, int zoom)
        {
            return new BoundingBox(ToLatLon(superX, superY + 1, zoom), ToLatLon(superX + 1, superY, zoom));
        }

        private static LatLon ToLatLon(double x, double y, int zoom)
        {
            double lon = x / zoom * 360.0 - 180.0;
            double lat = Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y / zoom))) * 180.0 / Math.PI;
            return new LatLon(lat, lon);
        }
    }
}
