/*
 * Native callback that evaluates one link during routing. It receives the link endpoints, length,
 * flag pointers, the id, the running cumulative cost, time and time zone. linkCost is passed by
 * ref, so whatever the callback writes becomes that link's cost.
 */
namespace App.Geocoding
{
    using System;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Routing;

    [NativeType("RouteCustomEval")]
    internal delegate void RouteCustomEvalCallback(
        LatLon LinkStart,
        LatLon LinkEnd,
        float length,
        IntPtr flags,
        IntPtr lastFlags,
        ulong link_id,
        LinkCost cumulativeCost,
        ref LinkCost linkCost,
        FeatureInfo streetOffset,
        uint linkNo,
        long ctime,
        int timezone,
        IntPtr userObj);
}
