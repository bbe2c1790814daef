namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A point of interest: a named point feature of a POI category.
    /// </summary>
    [JSONSerializable]
    public class Poi : PointFeature
    {
        public Poi()
        {
        }

        public Poi(PointFeature point, PoiType type)
            : base(point.Location)
        {
            Name = point.Name;
            Attributes = point.Attributes;
            Type = type;
        }

        [Serialize]
        public PoiType Type { get; set; }
    }
}
