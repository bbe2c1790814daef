using System;

namespace Zennetia.GeoBase.Geometry
{
    /// <summary>
    /// A polyline through the given points.
    /// </summary>
    public class LineString
    {
        private readonly LatLon[] points;

        public LineString(LatLon[] points)
        {
            this.points = points;
        }

        /// <summary>
        /// How far along the line (0 at its first point, 1 at its last, by length) the point on the
        /// line nearest to location lies; found tells whether location is within a metre of the line.
        /// </summary>
        public double PercentAlong(LatLon location, out bool found)
        {
            double total = 0, along = 0, best = double.MaxValue;
            for (int i = 1; i < points.Length; i++)
            {
                LatLon a = points[i - 1], b = points[i];
                double scale = Math.Cos(a.Lat * Math.PI / 180);
                double dx = (b.Lon - a.Lon) * scale, dy = b.Lat - a.Lat;
                double px = (location.Lon - a.Lon) * scale, py = location.Lat - a.Lat;
                double lengthSquared = dx * dx + dy * dy;
                double t = lengthSquared == 0 ? 0 : Math.Max(0, Math.Min(1, (px * dx + py * dy) / lengthSquared));
                var nearest = new LatLon(a.Lat + t * (b.Lat - a.Lat), a.Lon + t * (b.Lon - a.Lon));
                double length = a.DistanceTo(b, DistanceUnit.METERS);
                double distance = nearest.DistanceTo(location, DistanceUnit.METERS);
                if (distance < best)
                {
                    best = distance;
                    along = total + t * length;
                }
                total += length;
            }
            found = best <= 1;
            return total == 0 ? 0 : along / total;
        }
    }
}
