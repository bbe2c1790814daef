/*
 * Native callback that delivers one link. It passes a name pointer with a name count, a point
 * buffer with its point count, z range, left and right reference and delta values, the link id,
 * two zip pointers, a time zone number and extra link data.
 */
namespace App.Geocoding
{
    using System;
    using Zennetia.GeoBase;

    [NativeType("ReturnLink")]
    internal delegate void ReturnLinkCallback(
        IntPtr name,
        int num_names,
        int flags,
        uint start_x,
        uint start_y,
        IntPtr points,
        int pt_cnt,
        int z_start,
        int z_end,
        int lref,
        int ldelta,
        int rref,
        int rdelta,
        ulong linkid,
        IntPtr lzip,
        IntPtr rzip,
        int tznum,
        LinkExtraData extraData);
}
