/*
 * Bit flags that select categories of debug logging, mirrored into a native enum. Each named
 * category is a single bit, so categories combine with OR. For example, Route with Navigation is
 * 0x420.
 */
namespace Zennetia.GeoBase
{
    using System;
    using Zennetia.GeoBase.Internal;

    /// <remarks>
    /// Any changes to this list should also be reflected in dLogSet.one.c and dLogSet.two.c
    /// </remarks>
    [Flags]
    [MakeNativeEnum("logset_gen.h", "LogSet", "Log")]
    enum DebugLogSet
    {
        None = 0x00,
        Other = 0x01,
        GeoCoder = 0x02,
        MemoryUsage = 0x04,
        Metrics = 0x08,
        Counter = 0x10,
        Route = 0x20,
        Renderers = 0x40,
        Allocators = 0x80,
        GeoStream = 0x100,
        Transactional = 0x200,
        Navigation = 0x400,
        Mapping = 0x800,
        /// <summary>
        /// 0xffff covers bits 0 to 15, so it includes every category from Other through Mapping but
        /// none of those above it.
        /// </summary>
        AllCommon = 0xffff,
        RouteDetail = 0x10000,
        Confidence = 0x20000,
        GeoStreamDebug = 0x40000,
        Projection = 0x80000,
        Directions = 0x100000,
        GeoCoderDetail = 0x200000,
        Repository = 0x400000,
        Interop = 0x10000000,
        LinkClassifier = 0x20000000,
        /// <summary>
        /// 0xfffffff covers bits 0 to 27. It includes RouteDetail through Repository but not
        /// Interop (bit 28) or LinkClassifier (bit 29), which must be added separately.
        /// </summary>
        AllInsane = 0xfffffff,
    }

}
