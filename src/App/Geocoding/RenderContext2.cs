using System;

namespace App.Geocoding
{
    /// <summary>
    /// Holds the native vector mapper of one render. It is ready (for a new mapper) while it holds
    /// none.
    /// </summary>
    internal class RenderContext2
    {
        internal RenderContext2()
        {
        }

        internal RenderContext2(IntPtr handle)
        {
            Handle = handle;
        }

        internal IntPtr Handle { get; set; }

        internal bool IsReady
        {
            get { return Handle == IntPtr.Zero; }
        }
    }
}
