namespace Zennetia.GeoBase
{
    /// <summary>
    /// A length with its unit.
    /// </summary>
    public class Distance
    {
        public readonly double Value;
        public readonly DistanceUnit Units;

        public Distance(double value, DistanceUnit units)
        {
            Value = value;
            Units = units;
        }
    }
}
