/*
 * Selects the map projection, either Mercator (0) or Lambert (1).
 */
namespace Zennetia.GeoBase
{
    public enum MapProjectionType
    {
        Mercator,
        Lambert
    }
}
