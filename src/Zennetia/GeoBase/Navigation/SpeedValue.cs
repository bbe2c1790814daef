namespace Zennetia.GeoBase.Navigation
{
    /// <summary>A speed with its unit.</summary>
    public struct SpeedValue
    {
        public SpeedValue(double value, SpeedUnit units)
            : this()
        {
            Value = value;
            Units = units;
        }

        public double Value { get; set; }

        public SpeedUnit Units { get; set; }
    }
}
