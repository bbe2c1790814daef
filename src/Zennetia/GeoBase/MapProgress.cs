/*
 * Reports map rendering progress, passing the map and a completion flag.
 */
namespace Zennetia.GeoBase
{
    public delegate void MapProgress(IMap caller, bool isComplete);
}
