using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// A latitude/longitude box from P1 (bottom left) to P2 (top right). With
    /// AllowCrossAntimeridian, P1 east of P2 means the box crosses longitude 180. A box with both
    /// corners Empty is empty, and Add or a point list fills it.
    /// </summary>
    [JSONSerializable]
    public class BoundingBox
    {
        private const long FullCircle = (long)(360 * LatLon.Scale);

        public BoundingBox()
        {
        }

        public BoundingBox(params LatLon[] points)
        {
            foreach (LatLon point in points)
            {
                Include(point);
            }
        }

        public BoundingBox(BoundingBox other)
        {
            P1 = other.P1;
            P2 = other.P2;
            AllowCrossAntimeridian = other.AllowCrossAntimeridian;
        }

        public BoundingBox(Rectangle rectangle)
        {
            P1 = LatLon.FromXY(rectangle.left, rectangle.bottom);
            P2 = LatLon.FromXY(rectangle.right, rectangle.top);
        }

        public static BoundingBox FromPoints(LatLon[] points)
        {
            return new BoundingBox(points);
        }

        [Serialize]
        public LatLon P1 { get; set; }

        [Serialize]
        public LatLon P2 { get; set; }

        [Serialize]
        public bool AllowCrossAntimeridian { get; set; }

        public LatLon BottomLeft
        {
            get { return P1; }
        }

        public LatLon TopRight
        {
            get { return P2; }
        }

        public bool IsValid
        {
            get { return P1.IsValid && P2.IsValid && P1.y <= P2.y && (P1.x <= P2.x || AllowCrossAntimeridian); }
        }

        private bool IsEmpty
        {
            get { return P1 == LatLon.Empty && P2 == LatLon.Empty; }
        }

        private bool Wraps
        {
            get { return AllowCrossAntimeridian && P1.x > P2.x; }
        }

        private long WidthUnits
        {
            get { return (long)P2.x - P1.x + (Wraps ? FullCircle : 0); }
        }

        /// <summary>Width in degrees of longitude.</summary>
        public double Width
        {
            get { return WidthUnits / LatLon.Scale; }
        }

        /// <summary>Height in degrees of latitude.</summary>
        public double Height
        {
            get { return ((long)P2.y - P1.y) / LatLon.Scale; }
        }

        public LatLon Center
        {
            get
            {
                long x = P1.x + WidthUnits / 2;
                return LatLon.FromXY((int)(x > FullCircle / 2 ? x - FullCircle : x), (int)(((long)P1.y + P2.y) / 2));
            }
        }

        public Rectangle Rectangle
        {
            get { return new Rectangle { left = P1.x, bottom = P1.y, right = P2.x, top = P2.y }; }
        }

        private bool ContainsX(int x)
        {
            return Wraps ? x >= P1.x || x <= P2.x : x >= P1.x && x <= P2.x;
        }

        public bool Contains(LatLon point)
        {
            return point.y >= P1.y && point.y <= P2.y && ContainsX(point.x);
        }

        public bool Intersects(BoundingBox other)
        {
            return P1.y <= other.P2.y && other.P1.y <= P2.y && (ContainsX(other.P1.x) || other.ContainsX(P1.x));
        }

        /// <summary>The point of the box nearest to point (the point itself when inside).</summary>
        public LatLon ClosestPointTo(LatLon point)
        {
            int y = MathUtil.Clamp(point.y, P1.y, P2.y);
            int x = ContainsX(point.x) ? point.x
                : AroundDistance(point.x, P1.x) <= AroundDistance(point.x, P2.x) ? P1.x : P2.x;
            return LatLon.FromXY(x, y);
        }

        private static long AroundDistance(int a, int b)
        {
            long d = Math.Abs((long)a - b) % FullCircle;
            return Math.Min(d, FullCircle - d);
        }

        /// <summary>Grows the box to take in the other box.</summary>
        public void Add(BoundingBox other)
        {
            if (!other.IsEmpty)
            {
                Include(other.P1);
                Include(other.P2);
            }
        }

        private void Include(LatLon point)
        {
            if (IsEmpty)
            {
                P1 = P2 = point;
                return;
            }
            P1 = LatLon.FromXY(Math.Min(P1.x, point.x), Math.Min(P1.y, point.y));
            P2 = LatLon.FromXY(Math.Max(P2.x, point.x), Math.Max(P2.y, point.y));
        }

        /// <summary>Widens the box by the distance on every side, within the world's bounds.</summary>
        public void Widen(Distance distance)
        {
            double dy = MathUtil.ConvertUnits(distance.Value, distance.Units, DistanceUnit.DEGREES) * LatLon.Scale;
            double dx = dy / Math.Cos(Center.Lat * Math.PI / 180);
            P1 = Widened(P1.x - dx, P1.y - dy);
            P2 = Widened(P2.x + dx, P2.y + dy);
        }

        private static LatLon Widened(double x, double y)
        {
            return new LatLon(MathUtil.Clamp(y / LatLon.Scale, -90, 90), MathUtil.Clamp(x / LatLon.Scale, -180, 180));
        }

        public override bool Equals(object obj)
        {
            BoundingBox other = obj as BoundingBox;
            return other != null && P1 == other.P1 && P2 == other.P2;
        }

        public override int GetHashCode()
        {
            return P1.GetHashCode() * 31 + P2.GetHashCode();
        }
    }
}
