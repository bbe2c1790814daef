namespace Zennetia.GeoBase.ImageUtils
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using App.Geocoding;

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

        /// <summary>
        /// An 8 bpp indexed copy of the image (the image itself is disposed); the image unchanged when
        /// the engine gives no pixels. The engine's palette entries are RGBA bytes.
        /// </summary>
        internal static Bitmap QuantizeTo8bpp(Bitmap image)
        {
            int width = image.Width;
            int height = image.Height;
            var handle = new CompressorHandle();
            BitmapData source = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                NativeMethods.CompressImage(width, height, source.Scan0, IntPtr.Zero, 0, ref handle);
            }
            finally
            {
                image.UnlockBits(source);
            }
            if (handle.pixels == IntPtr.Zero || handle.palette == IntPtr.Zero)
                return image;
            try
            {
                var result = new Bitmap(width, height, PixelFormat.Format8bppIndexed);
                ColorPalette palette = result.Palette;
                var rgba = new byte[handle.paletteSize * 4];
                Marshal.Copy(handle.palette, rgba, 0, rgba.Length);
                for (int i = 0; i < handle.paletteSize && i < palette.Entries.Length; i++)
                    palette.Entries[i] = Color.FromArgb(rgba[i * 4 + 3], rgba[i * 4], rgba[i * 4 + 1], rgba[i * 4 + 2]);
                result.Palette = palette;
                BitmapData target = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                try
                {
                    var row = new byte[width];
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(handle.pixels + y * width, row, 0, width);
                        Marshal.Copy(row, 0, target.Scan0 + y * target.Stride, width);
                    }
                }
                finally
                {
                    result.UnlockBits(target);
                }
                image.Dispose();
                return result;
            }
            finally
            {
                NativeMethods.ReleaseCompressor(handle);
            }
        }
    }
}
