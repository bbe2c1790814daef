namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A point feature.
    /// </summary>
    [JSONSerializable]
    public class PointFeature : GISObject
    {
        public PointFeature()
        {
        }

        public PointFeature(LatLon location)
        {
            Location = location;
        }

        [Serialize]
        public LatLon Location { get; set; }

        internal override FeatureType FeatureType
        {
            get { return FeatureType.Point; }
        }

        internal override LatLon[] NativePoints
        {
            get { return new LatLon[] { Location }; }
        }
    }
}
