namespace Zennetia.GeoBase
{
    using System;
    using App.Geocoding;
    using Zennetia.GeoBase.Repositories;
    using Zennetia.GeoBase.Routing;

    /// <summary>
    /// Reads street links from the local map data.
    /// </summary>
    internal static class LocalStreetLink
    {
        /// <summary>The bit of UnmanagedStreetLink.flags set on a link of a roundabout.</summary>
        internal const uint RoundaboutFlag = 0x1;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The link linkNo (0 for the first) of the street at feature.
        /// </summary>
        internal static StreetLink GetStreetLink(FeatureInfo feature, uint linkNo)
        {
            return GetStreetLink(feature, linkNo, StreetName(feature));
        }

        /// <summary>
        /// The name of the street at feature, or null.
        /// </summary>
        internal static unsafe string StreetName(FeatureInfo feature)
        {
            GBMarshalHelper.gb_street* street = NativeMethods.GetStreets(feature);
            if (street == null)
                return null;
            try
            {
                return StringUtil.PtrToString(street->name);
            }
            finally
            {
                NativeMethods.ReleaseStreet((IntPtr)street);
            }
        }

        /// <summary>
        /// The link with the street's name; its id is made of the street's file, offset and linkNo,
        /// its flags hold the speed limit the engine gives the link for a default vehicle now.
        /// </summary>
        internal static unsafe StreetLink GetStreetLink(FeatureInfo feature, uint linkNo, string streetName)
        {
            var native = new UnmanagedStreetLink();
            NativeMethods.GetStreetLink(feature, linkNo, ref native);
            try
            {
                var points = new LatLon[native.numPoints];
                for (int i = 0; i < points.Length; i++)
                    points[i] = ((LatLon*)native.points)[i];
                double speed;
                SpeedUnit units;
                SpeedLimitSource source;
                long now = (long)(DateTime.UtcNow - UnixEpoch).TotalSeconds;
                NativeMethods.GetSpeedLimit(feature, linkNo, 1, new VehicleSpec(), IntPtr.Zero, now, out speed, out units, out source);
                return new StreetLink
                {
                    LinkId = ((ulong)feature.file << 48) | ((ulong)feature.offset << 16) | linkNo,
                    Vendor = VendorOf(Repository.CurrentThreadRepository),
                    Points = points,
                    Names = streetName == null ? new string[0] : new string[] { streetName },
                    Flags = new StreetLinkFlags
                    {
                        ROUNDABOUT = (native.flags & RoundaboutFlag) != 0,
                        ImpliedSpeedLimit = speed,
                        SPEED_UNITS = units,
                        SpeedLimitSource = source
                    }
                };
            }
            finally
            {
                NativeMethods.FreeStreetLink(ref native);
            }
        }

        /// <summary>
        /// The vendor of the repository's data files, or null when they have several.
        /// </summary>
        private static string VendorOf(Repository repository)
        {
            string vendor = null;
            foreach (Repository part in repository.GetRepositories())
            {
                var file = part as SimpleRepository;
                if (file == null)
                    continue;
                if (vendor != null && vendor != file.VendorName)
                    return null;
                vendor = file.VendorName;
            }
            return vendor;
        }
    }
}
