namespace Zennetia.GeoBase
{
    using System;
    using App.Geocoding;

    internal static partial class GBMarshalHelper
    {
        /// <summary>
        /// The shape points of a street, copied out of the engine's result, which is then released.
        /// The engine's record has no direction, so reversed is always false.
        /// </summary>
        internal static unsafe LatLon[] QueryStreetPoints(FeatureInfo info, out int pointCount, out bool reversed)
        {
            reversed = false;
            gb_streetpoints* result = NativeMethods.GetStreetPoints(info);
            if (result == null)
            {
                pointCount = 0;
                return new LatLon[0];
            }
            try
            {
                pointCount = result->numPoints;
                return CopyPoints(result->points, result->numPoints);
            }
            finally
            {
                NativeMethods.ReleaseStreetPoints((IntPtr)result);
            }
        }

        /// <summary>The end points of the links of a street.</summary>
        internal static unsafe LatLon[] QueryLinkEnds(FeatureInfo info)
        {
            NativeLineString* result = NativeMethods.GetLineString(info);
            if (result == null)
            {
                return new LatLon[0];
            }
            try
            {
                return CopyPoints(result->points, result->numPoints);
            }
            finally
            {
                NativeMethods.ReleaseLineString((IntPtr)result);
            }
        }

        private static unsafe LatLon[] CopyPoints(LatLon* points, int count)
        {
            LatLon[] copy = new LatLon[count];
            for (int i = 0; i < count; i++)
            {
                copy[i] = points[i];
            }
            return copy;
        }
    }
}
