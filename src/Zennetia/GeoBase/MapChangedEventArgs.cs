using System;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Event data of a map change: the centre and zoom the map shows after it.
    /// </summary>
    public class MapChangedEventArgs : EventArgs
    {
        public MapChangedEventArgs(LatLon center, double zoom)
        {
            Center = center;
            Zoom = zoom;
        }

        public LatLon Center { get; private set; }

        public double Zoom { get; private set; }
    }
}
