using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;

namespace Zennetia.GeoBase.ImageUtils
{
    /// <summary>
    /// Writes images to HTTP responses and merges image layers.
    /// </summary>
    public static class ASPGraphicsUtils
    {
        public static void WriteToOutputAsPNG(Image image, HttpResponse response, out int imageSizeBytes)
        {
            using (var stream = new MemoryStream())
            {
                lock (image)
                {
                    image.Save(stream, ImageFormat.Png);
                }
                imageSizeBytes = (int)stream.Length;
                response.ContentType = "image/png";
                stream.WriteTo(response.OutputStream);
            }
        }

        /// <summary>
        /// Writes the image as a GIF in which the given colour is transparent.
        /// </summary>
        public static void WriteToOutputAsGIF(Image image, Color colorToMakeTransparent, HttpResponse response)
        {
            using (var bitmap = new Bitmap(image))
            using (var stream = new MemoryStream())
            {
                bitmap.MakeTransparent(colorToMakeTransparent);
                bitmap.Save(stream, ImageFormat.Gif);
                response.ContentType = "image/gif";
                stream.WriteTo(response.OutputStream);
            }
        }

        /// <summary>
        /// A new image of the first image's size with the images drawn in order, the first at the bottom.
        /// </summary>
        public static Image MergeImages(IList<Image> images)
        {
            Size size = images[0].Size;
            var result = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(result))
            {
                foreach (Image image in images)
                {
                    lock (image)
                    {
                        graphics.DrawImage(image, 0, 0, size.Width, size.Height);
                    }
                }
            }
            return result;
        }
    }
}
