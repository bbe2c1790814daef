/*
 * Finds the handler at a screen point and exposes its mouse events handler.
 */
namespace Zennetia.GeoBase
{
    public interface IMapMouseHandler
    {
        IMapMouseHandler HitTest(int x, int y, IMap aMap);
        MapMouseEventsHandler MapMouseEventsHandler { get; }
    }
}
