namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;
    using Zennetia.GeoBase.Routing;

    /// <summary>
    /// The attributes of a street link: whether it is part of a roundabout and its implied speed
    /// limit, in SPEED_UNITS, with where that limit comes from.
    /// </summary>
    [JSONSerializable]
    public struct StreetLinkFlags
    {
        [Serialize]
        public bool ROUNDABOUT;

        [Serialize]
        public double ImpliedSpeedLimit;

        [Serialize]
        public SpeedUnit SPEED_UNITS;

        [Serialize]
        public SpeedLimitSource SpeedLimitSource;
    }
}
