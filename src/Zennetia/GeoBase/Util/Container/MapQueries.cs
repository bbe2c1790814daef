using System;
using App.Geocoding;

namespace Zennetia.GeoBase.Util.Container
{
    /// <summary>
    /// Builds the native query of a renderer's current view, and holds the overlay layers drawn
    /// with it.
    /// </summary>
    internal class MapQueries
    {
        private const double MetersPerDegree = 111319.49;
        private readonly MapOptions options;

        internal MapQueries(MapOptions options)
        {
            this.options = options;
            Overlays = new int[0];
        }

        internal int[] Overlays { get; set; }

        internal double MetersPerPixel
        {
            get
            {
                int worldPixels = options.TilesPerSuperTile * options.Zooms[options.ZoomLevel] * options.TileSize;
                return 2 * Math.PI * 6378137 * Math.Cos(options.Center.Lat * Math.PI / 180) / worldPixels;
            }
        }

        /// <summary>
        /// The area of the view (north up) and its size in pixels.
        /// </summary>
        internal MapQuery CreateQuery()
        {
            LatLon center = options.Center;
            double halfHeight = options.Size.Height / 2d * MetersPerPixel / MetersPerDegree;
            double halfWidth = options.Size.Width / 2d * MetersPerPixel /
                               (MetersPerDegree * Math.Max(0.01, Math.Cos(center.Lat * Math.PI / 180)));
            LatLon bottomLeft = new LatLon(center.Lat - halfHeight, center.Lon - halfWidth);
            LatLon topRight = new LatLon(center.Lat + halfHeight, center.Lon + halfWidth);
            var query = new MapQuery { width = options.Size.Width, height = options.Size.Height };
            query.bounds.left = bottomLeft.x;
            query.bounds.bottom = bottomLeft.y;
            query.bounds.right = topRight.x;
            query.bounds.top = topRight.y;
            return query;
        }
    }
}
