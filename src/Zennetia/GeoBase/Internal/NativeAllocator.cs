namespace Zennetia.GeoBase.Internal
{
    using System;
    using App.Geocoding;

    /// <summary>
    /// A native geocoder allocator: the results of the searches made with it live until it is disposed.
    /// </summary>
    internal sealed class NativeAllocator : IDisposable
    {
        public IntPtr ptr;

        public NativeAllocator()
        {
            ptr = NativeGeoBaseMethods.CreateGeocoderAllocator();
        }

        public void Dispose()
        {
            if (ptr != IntPtr.Zero)
                NativeGeoBaseMethods.DeleteGeocoderAllocator(ptr);
            ptr = IntPtr.Zero;
        }
    }
}
