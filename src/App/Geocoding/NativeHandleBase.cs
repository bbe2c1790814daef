using System;

namespace App.Geocoding
{
    /// <summary>
    /// A managed owner of one engine object; Dispose releases it.
    /// </summary>
    internal abstract class NativeHandleBase : IDisposable
    {
        internal abstract IntPtr Handle { get; }

        public abstract void Dispose();
    }
}
