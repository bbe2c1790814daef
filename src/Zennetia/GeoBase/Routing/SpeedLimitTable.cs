using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// Speed limits by road class ('1' for the fastest class), in one speed unit.
    /// </summary>
    internal class SpeedLimitTable
    {
        private readonly Dictionary<char, double> limits = new Dictionary<char, double>();

        public SpeedLimitTable(SpeedUnit unit)
        {
            Unit = unit;
        }

        public SpeedUnit Unit { get; private set; }

        /// <summary>
        /// 0 for a road class without a limit.
        /// </summary>
        public double this[char roadClass]
        {
            get
            {
                double limit;
                return limits.TryGetValue(roadClass, out limit) ? limit : 0;
            }
            set { limits[roadClass] = value; }
        }
    }
}
