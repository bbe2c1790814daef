using System;
using System.Globalization;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// The tile a request names in its "t" parameter: "x,y,zoom[,size[,tilesPerSuperTile[,scale[,type]]]]".
    /// Zoom is the number of super tiles across the world, so the world is
    /// Zoom * TilesPerSuperTile * TileSize pixels wide (Web Mercator).
    /// </summary>
    public class TileParams
    {
        public const int DefaultTileSize = 300;
        public const int DefaultTilesPerSuperTile = 4;

        public TileParams(string t, string auxLayer, string ignoreCache)
        {
            string[] parts = t.Split(',');
            if (parts.Length < 3 || parts.Length > 7)
                throw new ArgumentException(String.Format("Invalid tile params: {0}", t));
            X = ParseInt(parts[0], "x");
            Y = ParseInt(parts[1], "y");
            Zoom = ParseInt(parts[2], "zoom");
            TileSize = parts.Length > 3 ? ParseInt(parts[3], "size") : DefaultTileSize;
            TilesPerSuperTile = parts.Length > 4 ? ParseInt(parts[4], "tilesPerSuperTile") : DefaultTilesPerSuperTile;
            DisplayScale = parts.Length > 5 ? ParseInt(parts[5], "scale") : 1;
            TileType = TileType.Raster;
            if (parts.Length > 6)
            {
                TileType type;
                if (!TryParseTileType(parts[6], out type))
                    throw new ArgumentException(String.Format("Invalid tile type: {0}", parts[6]));
                TileType = type;
            }
            if (Zoom < 1 || TileSize < 1 || TilesPerSuperTile < 1 || DisplayScale < 1)
                throw new ArgumentException(String.Format("Invalid tile params: {0}", t));
            if (Array.IndexOf(GeoStreamSettings.AllowedScales, DisplayScale) < 0)
                throw new ArgumentException(String.Format("Display scale {0} is not allowed", DisplayScale));
            if (!IsVectorTile && Array.IndexOf(GeoStreamSettings.AllowedBaseTileSizes, TileSize) < 0)
                throw new ArgumentException(String.Format("Tile size {0} is not allowed", TileSize));
            if (IsVectorTile && TilesPerSuperTile != 1)
                throw new ArgumentException("Vector tiles are one per super tile");
            LayerIndex = String.IsNullOrEmpty(auxLayer) ? 0 : ParseInt(auxLayer, "auxlayer");
            BasemapLayer = BasemapLayer.GetLayer(LayerIndex);
            IgnoreCache = !String.IsNullOrEmpty(ignoreCache) && ignoreCache != "0" && !ignoreCache.Equals("false", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A copy; with scaleDown the display scale becomes 1 and the tile size shrinks to match.
        /// </summary>
        public TileParams(TileParams other, bool scaleDown)
        {
            X = other.X;
            Y = other.Y;
            Zoom = other.Zoom;
            TilesPerSuperTile = other.TilesPerSuperTile;
            TileType = other.TileType;
            LayerIndex = other.LayerIndex;
            BasemapLayer = other.BasemapLayer;
            IgnoreCache = other.IgnoreCache;
            TileSize = scaleDown ? other.TileSize / other.DisplayScale : other.TileSize;
            DisplayScale = scaleDown ? 1 : other.DisplayScale;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
        public int Zoom { get; private set; }
        public int TileSize { get; private set; }
        public int TilesPerSuperTile { get; private set; }
        public int DisplayScale { get; private set; }
        public TileType TileType { get; private set; }
        public int LayerIndex { get; private set; }
        public BasemapLayer BasemapLayer { get; private set; }
        public bool IgnoreCache { get; private set; }

        public bool IsVectorTile
        {
            get { return TileType == TileType.Vector; }
        }

        /// <summary>
        /// The width of a super tile in pixels.
        /// </summary>
        public int MapScale
        {
            get { return TileSize * TilesPerSuperTile; }
        }

        public bool AreOutOfBounds
        {
            get
            {
                int tilesAcross = Zoom * TilesPerSuperTile;
                return X < 0 || Y < 0 || X >= tilesAcross || Y >= tilesAcross;
            }
        }

        /// <summary>
        /// The area of this tile's super tile.
        /// </summary>
        public BoundingBox[] BoundingBoxes
        {
            get { return new[] { new SuperTileParams(this).BoundingBox }; }
        }

        public override string ToString()
        {
            return String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5},{6} layer {7}",
                X, Y, Zoom, TileSize, TilesPerSuperTile, DisplayScale, TileType, LayerIndex);
        }

        private static bool TryParseTileType(string text, out TileType type)
        {
            type = TileType.Raster;
            foreach (TileType value in Enum.GetValues(typeof(TileType)))
            {
                if (value.ToString().Equals(text, StringComparison.OrdinalIgnoreCase))
                {
                    type = value;
                    return true;
                }
            }
            return false;
        }

        private static int ParseInt(string text, string name)
        {
            int value;
            if (!Int32.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                throw new ArgumentException(String.Format("Invalid {0} in tile params: {1}", name, text));
            return value;
        }
    }
}
