/*
 * The four corner positions where a balloon can be placed.
 */
namespace Zennetia.GeoBase
{
    public enum BalloonLocation
    {
        NorthEast,
        NorthWest,
        SouthEast,
        SouthWest
    }
}
