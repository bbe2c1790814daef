/*
 * Categories of line features, such as railways, waterways and administrative borders.
 */
namespace Zennetia.GeoBase
{
    public enum LineType
    {
        RailwayTunnel,
        Railway,
        River,
        Canal,
        County,
        State,
        Country
    }
}
