using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A point in fixed point micro-degrees (x = longitude, y = latitude), laid out as the native
    /// point. The low four bits of each coordinate carry a z-level. (0, 0) is Empty.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct LatLon
    {
        internal const double Scale = 1000000.0;
        private const double Rad = Math.PI / 180;

        public int x;
        public int y;

        public static readonly LatLon Empty = new LatLon();

        public LatLon(double lat, double lon)
        {
            x = checked((int)Math.Round(lon * Scale));
            y = checked((int)Math.Round(lat * Scale));
        }

        public LatLon(LatLon other)
        {
            x = other.x;
            y = other.y;
        }

        /// <summary>The packed form of AsInt64: x in the low 32 bits, y in the high 32 bits.</summary>
        public LatLon(ulong packed)
        {
            x = (int)(uint)packed;
            y = (int)(uint)(packed >> 32);
        }

        /// <summary>Parses "lat,lon" in invariant culture; throws FormatException on anything else.</summary>
        public LatLon(string text)
        {
            string[] parts = text.Split(',');
            double lat, lon;
            if (parts.Length != 2 || !TryParseDegrees(parts[0], out lat) || !TryParseDegrees(parts[1], out lon))
            {
                throw new FormatException("Not a \"lat,lon\" location: " + text);
            }
            this = new LatLon(lat, lon);
        }

        private static bool TryParseDegrees(string s, out double value)
        {
            return double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                && Math.Abs(value * Scale) <= int.MaxValue;
        }

        public static LatLon FromXY(int x, int y)
        {
            LatLon result;
            result.x = x;
            result.y = y;
            return result;
        }

        public double Lat
        {
            get { return y / Scale; }
        }

        public double Lon
        {
            get { return x / Scale; }
        }

        public bool IsValid
        {
            get { return this != Empty && Math.Abs(Lat) <= 90 && Math.Abs(Lon) <= 180; }
        }

        public long AsInt64
        {
            get { return (long)(((ulong)(uint)y << 32) | (uint)x); }
        }

        public LatLon WithNoZLevel
        {
            get { return FromXY(x & ~0xF, y & ~0xF); }
        }

        /// <summary>Great-circle distance.</summary>
        public double DistanceTo(LatLon other, DistanceUnit unit)
        {
            double lat1 = Lat * Rad, lat2 = other.Lat * Rad;
            double dLat = lat2 - lat1, dLon = (other.Lon - Lon) * Rad;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return MathUtil.DistToUnits(2 * Math.Asin(Math.Min(1, Math.Sqrt(h))), unit);
        }

        /// <summary>Flat-earth approximation of DistanceTo, good over short distances.</summary>
        public double QuickDistanceTo(LatLon other, DistanceUnit unit)
        {
            double dLat = (other.Lat - Lat) * Rad;
            double dLon = (other.Lon - Lon) * Rad * Math.Cos((Lat + other.Lat) / 2 * Rad);
            return MathUtil.DistToUnits(Math.Sqrt(dLat * dLat + dLon * dLon), unit);
        }

        public bool IsWithin(LatLon bottomLeft, LatLon topRight)
        {
            return x >= bottomLeft.x && x <= topRight.x && y >= bottomLeft.y && y <= topRight.y;
        }

        public static bool operator ==(LatLon a, LatLon b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(LatLon a, LatLon b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is LatLon && this == (LatLon)obj;
        }

        public override int GetHashCode()
        {
            return x ^ (y << 16 | (int)((uint)y >> 16));
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.######},{1:0.######}", Lat, Lon);
        }
    }
}
