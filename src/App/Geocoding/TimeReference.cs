/*
 * Says whether a routing time refers to departure (0) or arrival (1).
 */
namespace App.Geocoding
{
    internal enum TimeReference : int
    {
        Departure = 0,
        Arrival = 1
    }
}
