namespace App.Geocoding
{
    using System;
    using Zennetia.GeoBase;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// The wrappers of the street queries, the two fields no other wrapper calls. The road handle
    /// they return is walked with ResolveStreet and freed with FreeStreets.
    /// </summary>
    internal partial class NativeMethods
    {
        internal static unsafe int QueryStreets(out void* road, ref Rectangle rect, int types)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError error;
            IntPtr message;
            int count = geoBaseQueryStreets(out road, ref rect, types, out error, out message);
            NativeErrorChecker.Check(error, message);
            return count;
        }

        internal static unsafe int QueryStreetsAtPoints(out void* road, IntPtr points, int numPoints, int types)
        {
            if (Settings.LoadError != null)
                throw Settings.LoadError;
            GBError error;
            IntPtr message;
            int count = geoBaseQueryStreetsAtPoints(out road, points, numPoints, types, out error, out message);
            NativeErrorChecker.Check(error, message);
            return count;
        }
    }
}
