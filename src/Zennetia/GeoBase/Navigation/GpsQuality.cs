namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// How good a GPS fix is; indicators says which of the values the receiver reported.
    /// </summary>
    public class GpsQuality
    {
        public GpsQualityIndicators indicators;

        public int NumSats;

        public GpsFixType Mode;

        /// <summary>
        /// The number of satellites, as status texts show it.
        /// </summary>
        public override string ToString()
        {
            return NumSats.ToString();
        }
    }
}
