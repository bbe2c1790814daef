/*
 * Native-mirrored enum in which DayOfWeek is 0 and DayOfMonth is 1.
 */
namespace Zennetia.GeoBase
{
    using Internal;

    [MakeNativeEnum("daytype.h", "DayType", "DayType")]
    public enum DayType
    {
        DayOfWeek,
        DayOfMonth
    }
}
