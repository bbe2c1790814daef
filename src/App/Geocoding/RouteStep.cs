using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    /// <summary>
    /// One direction of a remote route: its kind, its points in driving order, its speed and
    /// headings, and its length in metres.
    /// </summary>
    internal class RouteStep
    {
        public RouteStep()
        {
            Points = new List<LatLon>();
            Info = new MovementInfo();
        }

        public MovementType Type { get; set; }

        public List<LatLon> Points { get; private set; }

        public MovementInfo Info { get; private set; }

        public int Length { get; set; }
    }
}
