/*
 * Road categories with explicit values 0 to 10, so each value stays fixed if members are
 * reordered.
 */
namespace App.Geocoding
{
    internal enum RoadClass : int
    {
        Highway = 0,
        Arterial = 1,
        Collector = 2,
        Local = 3,
        Ramp = 4,
        Service = 5,
        Track = 6,
        Path = 7,
        Ferry = 8,
        Tunnel = 9,
        Bridge = 10
    }
}
