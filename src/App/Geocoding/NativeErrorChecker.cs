using System;
using Zennetia.GeoBase.Internal;

namespace App.Geocoding
{
    /// <summary>
    /// The error check under the name some wrappers use; see NativeErrorHandler.
    /// </summary>
    internal static class NativeErrorChecker
    {
        public static void Check(GBError error, IntPtr message)
        {
            NativeErrorHandler.Check(error, message);
        }

        public static void CheckError(GBError error, IntPtr message)
        {
            NativeErrorHandler.Check(error, message);
        }
    }
}
