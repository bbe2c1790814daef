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
            LatLon[][] parts = feature.Parts;
            Location = parts.Length > 0 && parts[0].Length > 0 ? parts[0][0] : LatLon.Empty;
            Name = feature.Name;
            Attributes = feature.Attributes;
        }
    }
}
