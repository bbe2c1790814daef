using System;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// One speed unit, optionally combined with the unit system it is shown in (Metric or
    /// Imperial); conversions ignore the unit system.
    /// </summary>
    [Flags]
    public enum SpeedUnit
    {
        Unknown = 0,
        MilesPerHour = 1,
        KilometersPerHour = 2,
        MetersPerSecond = 4,
        Metric = 0x100,
        Imperial = 0x200,
    }
}
