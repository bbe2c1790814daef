namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// An area feature: its boundary ring.
    /// </summary>
    [JSONSerializable]
    public class Polygon : GISObject
    {
        public Polygon()
        {
        }

        public Polygon(LatLon[] points)
        {
            Points = points;
        }

        [Serialize]
        public LatLon[] Points { get; set; }

        internal override FeatureType FeatureType
        {
            get { return FeatureType.Polygon; }
        }

        internal override LatLon[] NativePoints
        {
            get { return Points; }
        }

        /// <summary>
        /// Whether the point is inside the ring (even-odd rule).
        /// </summary>
        public bool Contains(LatLon point)
        {
            bool inside = false;
            LatLon[] ring = Points;
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                if ((ring[i].y > point.y) != (ring[j].y > point.y)
                    && point.x < (double)(ring[j].x - ring[i].x) * (point.y - ring[i].y) / (ring[j].y - ring[i].y) + ring[i].x)
                    inside = !inside;
            }
            return inside;
        }
    }
}
