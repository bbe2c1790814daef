/*
 * A ushort flag whose known values are 0 (Unset) and 255 (Saturated).
 */
namespace App.Geocoding
{
    internal enum RouteFlag2 : ushort
    {
        Unset = 0,
        Saturated = 255
    }
}
