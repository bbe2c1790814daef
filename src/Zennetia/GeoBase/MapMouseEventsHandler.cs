namespace Zennetia.GeoBase
{
    /// <summary>
    /// The mouse handler of one map item, which the item hands out through IMapMouseHandler.
    /// </summary>
    public class MapMouseEventsHandler
    {
    }
}
