/*
 * Kinds of geocode match. Values are implicit, from 0 upward in declaration order, so reordering
 * the members changes their numbers.
 */
namespace Zennetia.GeoBase
{
    public enum GeoCodeMatch
    {
        MATCH_STREET,
        MATCH_CITY,
        MATCH_STATE,
        MATCH_STATE_ALONE,
        MATCH_ZIP,
        MATCH_SUBURB,
        MATCH_REGION,
        MATCH_FULL_POSTCODE,
        MATCH_POINT_ADDRESS,
        CrossStreetOffset
    }
}
