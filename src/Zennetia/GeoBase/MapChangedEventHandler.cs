/*
 * Handler for map-changed events, taking a sender and MapChangedEventArgs.
 */
namespace Zennetia.GeoBase
{
    public delegate void MapChangedEventHandler(object sender, MapChangedEventArgs e);
}
