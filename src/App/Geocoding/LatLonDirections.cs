/*
 * Wraps an existing point array as Directions without any calculation.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace App.Geocoding
{
    internal class LatLonDirections : Directions
    {
        internal LatLonDirections(LatLon[] points)
        {
            points_cache = points;
        }
    }
}
