/*
 * Bit flags for supported features. For example, mapping with routing is 1|8 = 9, and SupportNone
 * is 0.
 */
namespace Zennetia.GeoBase
{
    using System;

    [Flags]
    public enum FeatureSupport
    {
        SupportNone            = 0,
        SupportMapping         = 1 << 0,
        SupportReverseGeocoding  = 1 << 1,
        SupportForwardGeocoding  = 1 << 2,
        SupportRouting         = 1 << 3
    };
}
