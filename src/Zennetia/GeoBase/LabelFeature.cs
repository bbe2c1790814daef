namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A map label: its text (Name) placed at a point.
    /// </summary>
    [JSONSerializable]
    internal class LabelFeature : PointFeature
    {
        public LabelFeature()
        {
        }

        /// <summary>A label for a feature, placed at its first point.</summary>
        public LabelFeature(GISObject feature)
        {
            LatLon[] points = feature.NativePoints;
            Location = points.Length > 0 ? points[0] : LatLon.Empty;
            Name = feature.Name;
            Attributes = feature.Attributes;
        }
    }
}
