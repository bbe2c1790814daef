namespace Zennetia.GeoBase
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// Reads street links from the local map data.
    /// </summary>
    internal static class LocalStreetLink
    {
        /// <summary>
        /// The link linkNo (0 for the first) of the street at feature.
        /// </summary>
        internal static unsafe StreetLink GetStreetLink(FeatureInfo feature, uint linkNo)
        {
            var native = new UnmanagedStreetLink();
            NativeMethods.GetStreetLink(feature, linkNo, ref native);
            try
            {
                var points = new LatLon[native.numPoints];
                for (int i = 0; i < points.Length; i++)
                    points[i] = native.points[i];
                var names = new string[native.numNames];
                for (int i = 0; i < names.Length; i++)
                    names[i] = StringUtil.PtrToString(native.names[i]);
                var flags = new StreetLinkFlags
                {
                    ROUNDABOUT = native.roundabout != 0,
                    ImpliedSpeedLimit = native.impliedSpeedLimit,
                    SPEED_UNITS = native.speedUnits,
                    SpeedLimitSource = native.speedLimitSource
                };
                return new StreetLink
                {
                    LinkId = native.linkId,
                    Vendor = StringUtil.PtrToString(native.vendor),
                    Points = points,
                    Names = names,
                    Flags = flags
                };
            }
            finally
            {
                NativeMethods.FreeStreetLink(ref native);
            }
        }
    }
}
