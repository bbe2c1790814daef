using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// One report of a GPS: where, heading (degrees), speed in units, when and how good.
    /// </summary>
    public class Position
    {
        public LatLon location;
        public double heading;
        public double speed;
        public SpeedUnit units;
        public int TickCount;
        public DateTime time;
        public GpsQuality quality;

        /// <summary>
        /// The sequence number of the report.
        /// </summary>
        public readonly int PositionNumber;

        public Position()
        {
        }

        public Position(int number)
        {
            PositionNumber = number;
        }
    }
}
