/*
 * Plain pair of two LatLon values, First and Second.
 */
namespace App.Geocoding
{
    using Zennetia.GeoBase;

    internal struct LatLonPair
    {
        public LatLon First;
        public LatLon Second;
    }
}
