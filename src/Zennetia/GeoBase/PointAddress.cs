namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A house number placed at its own location on a street.
    /// </summary>
    [JSONSerializable]
    public class PointAddress
    {
        [Serialize]
        public LatLon Location { get; set; }

        [Serialize]
        public string Number { get; set; }
    }
}
