/*
 * Chooses local data (0) or GeoStream (1) as the library source.
 */
namespace Zennetia.GeoBase
{
    public enum LibraryMode
    {
        Local,
        GeoStream
    }
}
