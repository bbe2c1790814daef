using System;

namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// How a country writes house numbers; 0 means unknown.
    /// </summary>
    [Flags]
    internal enum AddressFormatFlags
    {
        HouseNumberBeforeStreet = 1,
        StreetNumFirst = HouseNumberBeforeStreet,
        NormalizeAdvancedHouseNumberingScheme = 2,
        StreetNumFirstFlagged = 4,
        StreetNumLastFlagged = 8,
        UnknownStreetNumberFormat = 16
    }
}
