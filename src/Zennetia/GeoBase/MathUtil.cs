using System;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Unit conversions and spherical-earth geometry on LatLon. Headings are compass degrees,
    /// clockwise from north.
    /// </summary>
    public static partial class MathUtil
    {
        [Flags]
        public enum EditDistanceOptions
        {
            AllowTranspositions = 1,
            RequireFirstCharacterMatch = 2,
            RequireDigitMatches = 4,
            IgnorePunctuation = 8,
        }

        public enum EditDistanceMode
        {
            Normal,
            Overwrite,
        }

        private const double EarthRadiusMeters = 6371008.8;
        private const double MercatorRadiusMeters = 6378137.0;
        private const double WgsEccentricity = 0.0818191908426215;
        private const double Rad = Math.PI / 180;

        public static double ConvertUnits(double value, DistanceUnit from, DistanceUnit to)
        {
            return value * Meters(from) / Meters(to);
        }

        public static double ConvertUnits(double value, SpeedUnit from, SpeedUnit to)
        {
            return value * MetersPerSecond(from) / MetersPerSecond(to);
        }

        /// <summary>Converts an arc of the earth's surface, in radians, to the given unit.</summary>
        public static double DistToUnits(double radians, DistanceUnit unit)
        {
            return ConvertUnits(radians, DistanceUnit.RADIANS, unit);
        }

        private static double Meters(DistanceUnit unit)
        {
            switch (unit)
            {
                case DistanceUnit.FEET: return 0.3048;
                case DistanceUnit.YARDS: return 0.9144;
                case DistanceUnit.MILES: return 1609.344;
                case DistanceUnit.METERS: return 1;
                case DistanceUnit.KILOMETERS: return 1000;
                case DistanceUnit.NAUTICAL_MILES: return 1852;
                case DistanceUnit.RADIANS: return EarthRadiusMeters;
                case DistanceUnit.DEGREES: return EarthRadiusMeters * Rad;
                case DistanceUnit.CENTIMETERS: return 0.01;
                case DistanceUnit.INCHES: return 0.0254;
                case DistanceUnit.DECAMETERS: return 10;
                default: throw new ArgumentOutOfRangeException("unit", unit, "Unknown distance unit");
            }
        }

        private static double MetersPerSecond(SpeedUnit unit)
        {
            switch (unit & ~(SpeedUnit.Metric | SpeedUnit.Imperial))
            {
                case SpeedUnit.MilesPerHour: return 0.44704;
                case SpeedUnit.KilometersPerHour: return 1 / 3.6;
                case SpeedUnit.MetersPerSecond: return 1;
                default: throw new ArgumentOutOfRangeException("unit", unit, "Unknown speed unit");
            }
        }

        public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
        {
            return value.CompareTo(min) < 0 ? min : value.CompareTo(max) > 0 ? max : value;
        }

        public static T Min<T>(params T[] values) where T : IComparable<T>
        {
            T result = values[0];
            foreach (T value in values)
            {
                if (value.CompareTo(result) < 0) result = value;
            }
            return result;
        }

        public static T Max<T>(params T[] values) where T : IComparable<T>
        {
            T result = values[0];
            foreach (T value in values)
            {
                if (value.CompareTo(result) > 0) result = value;
            }
            return result;
        }

        /// <summary>Calls action once per bit of mask, lowest bit first, up to the highest set bit.</summary>
        public static void ForEachBit(Action<bool> action, uint mask)
        {
            for (; mask != 0; mask >>= 1)
            {
                action((mask & 1) != 0);
            }
        }

        /// <summary>
        /// Squared straight-line distance in raw fixed point units (no trigonometry): cheap, for
        /// ranking and thresholds.
        /// </summary>
        public static double ApproximateDistanceTo(LatLon a, LatLon b)
        {
            double dx = (double)b.x - a.x, dy = (double)b.y - a.y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// 1 at zero distance, falling off as exp(-degrees / scale); 0 when either point is Empty.
        /// </summary>
        public static double GetDistanceDissipationScore(LatLon a, LatLon b, double scale)
        {
            if (a == LatLon.Empty || b == LatLon.Empty)
            {
                return 0;
            }
            return Math.Exp(-a.DistanceTo(b, DistanceUnit.DEGREES) / scale);
        }

        /// <summary>Initial great-circle heading from a to b, 0 to 360.</summary>
        public static double GetHeading(LatLon a, LatLon b)
        {
            double lat1 = a.Lat * Rad, lat2 = b.Lat * Rad, dLon = (b.Lon - a.Lon) * Rad;
            double heading = Math.Atan2(Math.Sin(dLon) * Math.Cos(lat2),
                Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon)) / Rad;
            return (heading + 360) % 360;
        }

        /// <summary>The signed turn from one heading to another, in (-180, 180].</summary>
        public static double HeadingDiff(double from, double to)
        {
            double diff = (to - from) % 360;
            if (diff > 180) diff -= 360;
            else if (diff <= -180) diff += 360;
            return diff;
        }

        /// <summary>The point at fraction t (0 = a, 1 = b) along the straight line in degrees.</summary>
        public static LatLon Interpolate(LatLon a, LatLon b, double t)
        {
            return new LatLon(a.Lat + (b.Lat - a.Lat) * t, a.Lon + (b.Lon - a.Lon) * t);
        }

        /// <summary>The point reached by going distance along a great circle with the given heading.</summary>
        public static LatLon MoveAhead(LatLon start, double heading, double distance, DistanceUnit unit)
        {
            double d = ConvertUnits(distance, unit, DistanceUnit.RADIANS), h = heading * Rad;
            double lat1 = start.Lat * Rad, lon1 = start.Lon * Rad;
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(h));
            double lon2 = lon1 + Math.Atan2(Math.Sin(h) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            double lon = (lon2 / Rad + 540) % 360 - 180;
            return new LatLon(lat2 / Rad, lon);
        }

        /// <summary>Spherical (web) Mercator metres.</summary>
        public static void LatLonToEPSG3857(LatLon point, out double x, out double y)
        {
            x = MercatorRadiusMeters * point.Lon * Rad;
            y = MercatorRadiusMeters * Math.Log(Math.Tan(Math.PI / 4 + point.Lat * Rad / 2));
        }

        /// <summary>Ellipsoidal (WGS 84) Mercator metres.</summary>
        public static void LatLonToEPSG3395(LatLon point, out double x, out double y)
        {
            double lat = point.Lat * Rad, esin = WgsEccentricity * Math.Sin(lat);
            x = MercatorRadiusMeters * point.Lon * Rad;
            y = MercatorRadiusMeters * Math.Log(Math.Tan(Math.PI / 4 + lat / 2) * Math.Pow((1 - esin) / (1 + esin), WgsEccentricity / 2));
        }
    }
}
