/*
 * Native street header with 1-byte packing, so its fields total exactly 16 bytes (2+2+4+4+4) with
 * no padding. Field order and types must match the native struct.
 */
namespace Zennetia.GeoBase
{
    using System.Runtime.InteropServices;
    using Zennetia.GeoBase.Internal;

    [MakeNativeStruct("majorStreet_gen.h", "major_street", pack = 1)]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct MajorStreet
    {
        public ushort flags;
        public ushort country;
        public uint map_name_offs;
        public uint hwy_name_offs;
        public uint num_points;
    }
}
