/*
 * Conditions under which an expansion continues. Each is its own bit (1 to 16), so conditions can
 * be combined.
 */
namespace Zennetia.GeoBase
{
    public enum ExpansionFlags
    {
        ContinuesOnGeoBaseStreetChange = 1 << 0,

        ContinuesOnSpeedLimitChange = 1 << 1,

        ContinuesOnCompassNameChange = 1 << 2,

        ContinuesOnNameChange = 1 << 3,

        ContinuesWhenHittingLinkCap = 1 << 4,
    }
}
