using System.Drawing;
using System.Drawing.Imaging;

namespace App.Geocoding
{
    /// <summary>
    /// New transparent bitmaps, or 32-bit copies of images.
    /// </summary>
    internal static class BlankImageFactory
    {
        public static Bitmap CreateBitmap(int width, int height)
        {
            return CreateBitmap(width, height, PixelFormat.Format32bppArgb);
        }

        public static Bitmap CreateBitmap(int width, int height, PixelFormat format)
        {
            var bitmap = new Bitmap(width, height, format);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Transparent);
            }
            return bitmap;
        }

        /// <summary>
        /// A 32-bit ARGB copy of the image; the image itself is left to the caller.
        /// </summary>
        public static Bitmap CreateBitmap(Image image)
        {
            Bitmap bitmap = CreateBitmap(image.Width, image.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                lock (image)
                {
                    graphics.DrawImage(image, 0, 0, image.Width, image.Height);
                }
            }
            return bitmap;
        }
    }
}
