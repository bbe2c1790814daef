namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A line feature.
    /// </summary>
    [JSONSerializable]
    public class Line : GISObject
    {
        public Line()
        {
        }

        public Line(LatLon[] points)
        {
            Points = points;
        }

        [Serialize]
        public LatLon[] Points { get; set; }

        internal override FeatureType FeatureType
        {
            get { return FeatureType.Line; }
        }

        internal override LatLon[] NativePoints
        {
            get { return Points; }
        }
    }
}
