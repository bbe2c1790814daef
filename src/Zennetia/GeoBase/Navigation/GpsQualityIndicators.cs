using System;

namespace Zennetia.GeoBase.Navigation
{
    [Flags]
    public enum GpsQualityIndicators
    {
        None = 0,
        NumSats = 1,
        Mode = 2
    }
}
