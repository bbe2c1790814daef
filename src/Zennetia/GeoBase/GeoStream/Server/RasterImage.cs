using System;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.ImageUtils;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.GeoStream.Server
{
	/// <summary>
	/// RasterImages are raster representations that provide standard methods
	/// for performing common tile operations
	/// </summary>
	public class RasterImage : ITileImage, IDisposable
	{
		private Image m_image;
		private Size m_size;

		/// <summary>
		///	Initializes a RasterImade with a width of <paramref name="width"/> and a height of <paramref name="height"/>
		/// </summary>
		/// <param name="width">Width of the image in pixels</param>
		/// <param name="height">Height of the image in pixels</param>
		public RasterImage(int width, int height)
		{
			// The size is kept in its own field so that Size does not have to touch the image.
			Size = new Size(width, height);
			Image = BlankImageFactory.CreateBitmap(width, height);
		}

		/// <summary>
		///	Loads a RasterImade from a stream
		/// </summary>
		/// <param name="stream">Stream representing a supported raster image format</param>
		public RasterImage(Stream stream)
		{
			// Image.FromStream keeps reading from the stream, so the caller must leave it open for
			// as long as this image is used.
			Image = Image.FromStream(stream);
			Size = Image.Size;
		}

		/// <summary>
		///	Loads a RasterImade from an existing Image
		/// </summary>
		/// <param name="image">Source image</param>
		public RasterImage(Image image)
		{
			// This object takes the given image, and Dispose will dispose it, so the caller must
			// not dispose it or use it afterwards.
			Image = image;
			Size = Image.Size;
		}

		/// <summary>
		/// Returns the width and height of the image combined as a Size object
		/// </summary>
		public Size Size
		{
			get { return m_size; }
			private set { m_size = value; }
		}

		/// <summary>
		/// Writes / Streams the RasterImage to an HTTP response as a PNG file.
		/// </summary>
		/// <param name="response">The <see cref="HttpResponse"/> to write the data to.</param>
		public void WriteToResponse(HttpResponse response)
		{
			int sizeBytes;
			WriteToResponse(response, out sizeBytes);
		}

		/// <summary>
		/// Writes / Streams the RasterImage to an HTTP response as a PNG file.
		/// </summary>
		/// <param name="response">The <see cref="HttpResponse"/> to write the data to.</param>
		/// <param name="imageSizeBytes">Size of the image in bytes</param>
		public void WriteToResponse(HttpResponse response, out int imageSizeBytes)
		{
			ASPGraphicsUtils.WriteToOutputAsPNG(Image, response, out imageSizeBytes);
		}

		/// <summary>
		/// Writes / Streams the RasterImage to an HTTP response as a GIF file.
		/// </summary>
		/// <param name="response">The <see cref="HttpResponse"/> to write the data to.</param>
		/// <param name="colorToMakeTransparent">Color to make transparent</param>
		public void WriteToResponseAsGif(HttpResponse response, Color colorToMakeTransparent)
		{
			ASPGraphicsUtils.WriteToOutputAsGIF(Image, colorToMakeTransparent, response);
		}

		/// <summary>
		/// Gets the RasterImage that is used when a request is made outside the tiles boundaries
		/// </summary>
		public static ITileImage GetOutOfBoundsTile(int width, int height)
		{
			// The tile is filled with solid black over the whole width and height, whatever the
			// blank bitmap starts with.
			var bitmap = BlankImageFactory.CreateBitmap(width, height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.FillRectangle(Brushes.Black, new RectangleF(0, 0, width, height));
			}
			return new RasterImage(bitmap);
		}

		/// <summary>
		/// Merges a list of RasterImages on top of one another
		/// </summary>
		/// <param name="images">Images to merge</param>
		public static RasterImage MergeImages(IList<RasterImage> images)
		{
			// The merged image is new; the source images are not disposed here and stay owned by
			// the caller.
			return new RasterImage(ASPGraphicsUtils.MergeImages(ArrayUtils.ConvertAll(images, image => image.Image)));
		}

		/// <summary>
		/// Simple interface method that allows implementation details to be hidden
		/// </summary>
		/// <value></value>
		public Image Image
		{
            get { return m_image; }
            private set { m_image = value; }
		}

        /// <summary>
        /// Unmanaged resources get released here.
        /// </summary>
        public void Dispose()
        {
            // Disposing the image makes this RasterImage unusable afterwards.
            Image.Dispose();
        }
	}
}
