using System;
using System.Drawing;

namespace Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers
{
    /// <summary>
    /// The tiles of a Web Mercator tile pyramid at one zoom that cover an area. Pixel coordinates
    /// are those of the whole world at that zoom (tileSize * 2^zoom wide); columns wrap around
    /// the antimeridian, and rows stop at the top and bottom edges of the world.
    /// </summary>
    class TileGrid
    {
        private const double MaxLatitude = 89.0;
        private readonly int _tileSize;
        private readonly long _tilesAcross;
        private readonly long _left, _right, _top, _bottom;
        private readonly long _firstColumn, _firstRow;

        public TileGrid(LatLon topLeft, LatLon bottomRight, int tileSize, int zoom)
        {
            _tileSize = tileSize;
            Zoom = zoom;
            _tilesAcross = 1L << zoom;
            var worldSize = (double)tileSize * _tilesAcross;

            double left = LonToPixel(topLeft.Lon, worldSize), right = LonToPixel(bottomRight.Lon, worldSize);
            if (right <= left)
                right += worldSize;
            _left = (long)Math.Round(left);
            _right = (long)Math.Round(right);
            var top = (long)Math.Round(LatToPixel(topLeft.Lat, worldSize));
            var bottom = (long)Math.Round(LatToPixel(bottomRight.Lat, worldSize));
            Size = new Size((int)(_right - _left), (int)(bottom - top));

            // Rows exist only inside the world; the area above its top edge has no tiles.
            VerticalOutOfBoundsDistanceInPixels = (int)Math.Min(Math.Max(0, -top), bottom - top);
            _top = Math.Max(0, top);
            _bottom = Math.Min((long)worldSize, bottom);

            _firstColumn = FloorDiv(_left, tileSize);
            ColumnCount = _right > _left ? (int)(FloorDiv(_right - 1, tileSize) - _firstColumn + 1) : 0;
            _firstRow = _top / tileSize;
            RowCount = _bottom > _top ? (int)((_bottom - 1) / tileSize - _firstRow + 1) : 0;
        }

        public int Zoom { get; private set; }

        /// <summary>
        /// Pixel size of the whole area, including any part outside the world.
        /// </summary>
        public Size Size { get; private set; }

        public int RowCount { get; private set; }

        public int ColumnCount { get; private set; }

        /// <summary>
        /// Pixels of the area above the top edge of the world.
        /// </summary>
        public int VerticalOutOfBoundsDistanceInPixels { get; private set; }

        public Cell this[int row, int column]
        {
            get
            {
                var tileLeft = (_firstColumn + column) * _tileSize;
                var tileTop = (_firstRow + row) * _tileSize;
                long x0 = Math.Max(_left, tileLeft), x1 = Math.Min(_right, tileLeft + _tileSize);
                long y0 = Math.Max(_top, tileTop), y1 = Math.Min(_bottom, tileTop + _tileSize);
                return new Cell
                {
                    Column = (int)(((_firstColumn + column) % _tilesAcross + _tilesAcross) % _tilesAcross),
                    Row = (int)(_firstRow + row),
                    Bounds = new System.Drawing.Rectangle((int)(x0 - tileLeft), (int)(y0 - tileTop), (int)(x1 - x0), (int)(y1 - y0))
                };
            }
        }

        /// <summary>
        /// One tile of the grid: its index in the pyramid and the part of it, in the tile's own
        /// pixels, that lies inside the area.
        /// </summary>
        public class Cell
        {
            public int Column;
            public int Row;
            public System.Drawing.Rectangle Bounds;
        }

        private static double LonToPixel(double lon, double worldSize)
        {
            return (lon + 180) / 360 * worldSize;
        }

        private static double LatToPixel(double lat, double worldSize)
        {
            var rad = Math.Max(-MaxLatitude, Math.Min(MaxLatitude, lat)) * Math.PI / 180;
            return (1 - Math.Log(Math.Tan(rad) + 1 / Math.Cos(rad)) / Math.PI) / 2 * worldSize;
        }

        private static long FloorDiv(long value, long divisor)
        {
            return value >= 0 ? value / divisor : -((-value + divisor - 1) / divisor);
        }
    }
}
