namespace Zennetia.GeoBase.ImageUtils
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Reduces images to 8 bits per pixel with the engine's compressor.
    /// </summary>
    internal static class ImageCompressor
    {
        /// <summary>
        /// An 8 bpp image the engine made: pixel indexes and palette, released with ReleaseCompressor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct CompressorHandle
        {
            public int width;
            public int height;
            public IntPtr pixels;
            public IntPtr palette;
            public int paletteSize;
        }
    }
}
