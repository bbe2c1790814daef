using System;

namespace Zennetia.GeoBase.Indexes
{
    /// <summary>
    /// An axis-aligned rectangle in fixed-point LatLon units (x = longitude, y = latitude).
    /// </summary>
    internal struct RTreeRect
    {
        public int MinX;
        public int MinY;
        public int MaxX;
        public int MaxY;

        public RTreeRect(BoundingBox box)
        {
            MinX = Math.Min(box.P1.x, box.P2.x);
            MinY = Math.Min(box.P1.y, box.P2.y);
            MaxX = Math.Max(box.P1.x, box.P2.x);
            MaxY = Math.Max(box.P1.y, box.P2.y);
        }

        public bool Intersects(RTreeRect other)
        {
            return MinX <= other.MaxX && other.MinX <= MaxX && MinY <= other.MaxY && other.MinY <= MaxY;
        }

        public RTreeRect Union(RTreeRect other)
        {
            return new RTreeRect
            {
                MinX = Math.Min(MinX, other.MinX),
                MinY = Math.Min(MinY, other.MinY),
                MaxX = Math.Max(MaxX, other.MaxX),
                MaxY = Math.Max(MaxY, other.MaxY)
            };
        }

        public double Area
        {
            get
            {
                return ((double)MaxX - MinX) * ((double)MaxY - MinY);
            }
        }
    }
}
