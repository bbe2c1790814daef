using System;

namespace Zennetia.GeoBase.Normalization
{
    /// <summary>
    /// How a country writes house numbers and street types; 0 means unknown.
    /// </summary>
    [Flags]
    internal enum AddressFormatFlags
    {
        None = 0,
        HouseNumberBeforeStreet = 1,
        StreetNumFirst = HouseNumberBeforeStreet,
        NormalizeAdvancedHouseNumberingScheme = 2,
        StreetNumFirstFlagged = 4,
        StreetNumLastFlagged = 8,
        UnknownStreetNumberFormat = 16,
        TypeBefore = 32,
        TypeAfter = 64
    }
}
