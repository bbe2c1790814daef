namespace Zennetia.GeoBase
{
    using System;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// Determines the type of geo feature query a feature handler will support.
    /// </summary>
    [Flags]
    [MakeNativeEnum("FeatureType_gen.h", "FeatureType", "FT_")]
    [Unobfuscated]
    public enum FeatureType
    {
        /// <summary>
        /// All is ~0, every bit set (-1), so it also covers bits no member names.
        /// </summary>
        All        = ~0,
        None       = 0,
        Line       = 1 << 0,
        Polygon    = 1 << 1,
        Point      = 1 << 2,
        RampEnd    = 1 << 3,
        PointAddress =  1 << 4,
        LabelTree  = 1 << 5
    }
}
