namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A location with a direction of travel in degrees clockwise from north.
    /// </summary>
    [JSONSerializable]
    public class Vector
    {
        [Serialize]
        public LatLon Location { get; set; }

        [Serialize]
        public double Heading { get; set; }
    }
}
