namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;
    using Zennetia.GeoBase.Routing;

    /// <summary>
    /// A speed limit as the map data gives it: the value, its units and where it came from.
    /// </summary>
    [JSONSerializable]
    public class SpeedLimit
    {
        public SpeedLimit()
        {
        }

        public SpeedLimit(double speed, SpeedUnit units, SpeedLimitSource source)
        {
            Speed = speed;
            Units = units;
            Source = source;
        }

        [Serialize]
        public double Speed { get; set; }

        [Serialize]
        public SpeedUnit Units { get; set; }

        [Serialize]
        public SpeedLimitSource Source { get; set; }
    }
}
