using System;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary> Name checks carried in the low bits of AddressMatcher2.MatchFlags </summary>
    [Flags]
    internal enum NameCheckType
    {
        None = 0,
        StreetType = 1,
        Directional = 2
    }
}
