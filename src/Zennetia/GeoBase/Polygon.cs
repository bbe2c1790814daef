namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// An area feature: its outer ring first, then its holes.
    /// </summary>
    [JSONSerializable]
    public class Polygon : GISObject
    {
        public Polygon()
        {
        }

        public Polygon(LatLon[][] rings)
        {
            Rings = rings;
        }

        [Serialize]
        public LatLon[][] Rings { get; set; }

        internal override FeatureType FeatureType
        {
            get { return FeatureType.Polygon; }
        }

        internal override LatLon[][] Parts
        {
            get { return Rings; }
        }

        /// <summary>
        /// Whether the point is inside the polygon: inside an odd number of its rings (even-odd rule).
        /// </summary>
        public bool Contains(LatLon point)
        {
            bool inside = false;
            foreach (LatLon[] ring in Rings)
            {
                for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
                {
                    if ((ring[i].y > point.y) != (ring[j].y > point.y)
                        && point.x < (double)(ring[j].x - ring[i].x) * (point.y - ring[i].y) / (ring[j].y - ring[i].y) + ring[i].x)
                        inside = !inside;
                }
            }
            return inside;
        }
    }
}
