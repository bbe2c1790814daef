namespace Zennetia.GeoBase.Routing
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A routing constraint (a restricted turn, a one-way) as the chain of links it covers: from
    /// the link fromLinkId through links, between startLocation and endLocation.
    /// </summary>
    [JSONSerializable]
    public class ConstraintLinks
    {
        [Serialize]
        public ulong fromLinkId;

        [Serialize]
        public ulong[] links;

        [Serialize]
        public LatLon startLocation;

        [Serialize]
        public LatLon endLocation;
    }
}
