/*
 * Builds one image from image parts by drawing each part's source rectangle into its destination
 * rectangle on a blank bitmap of the background size. Later parts paint over earlier ones, and
 * parts without an image are skipped, which leaves their area as the blank background.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace App.Geocoding
{
	internal class StitchParams
	{
		public Rectangle SourceRect { get; set; }
		public Rectangle DestinationRect { get; set; }
	}

	internal class ImageStitcher
    {
		public static Image CombineImages(List<ImagePartRequest> requests, Size backgroundSize, int opacityPercent)
		{
			var img = BlankImageFactory.CreateBitmap(backgroundSize.Width, backgroundSize.Height);

			using (var graphics = Graphics.FromImage(img))
			using (var imageAttributes = new ImageAttributes())
			{
				if (opacityPercent == 100)
				{
					// If no opacity then copy to speed up
					graphics.CompositingMode = CompositingMode.SourceCopy;
					graphics.InterpolationMode = InterpolationMode.Bilinear;
				}

				// Matrix33 scales each pixel's alpha, so an opacityPercent of 50 gives 0.5 and
				// draws parts at half their alpha.
				var imageOpacity = new ColorMatrix {Matrix33 = opacityPercent/100f};
				imageAttributes.SetColorMatrix(imageOpacity, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);
				// Mirrored tiling supplies pixels beyond the source rectangle's edges when a part
				// is scaled, instead of blending transparent pixels in at the seams.
				imageAttributes.SetWrapMode(WrapMode.TileFlipXY);

				foreach (var request in requests)
				{
					var image = request.ResponseImage;
					if (image != null)
						graphics.DrawImage(image,
							request.StitcherParams.DestinationRect,
							request.StitcherParams.SourceRect.X, request.StitcherParams.SourceRect.Y,
							request.StitcherParams.SourceRect.Width, request.StitcherParams.SourceRect.Height,
							GraphicsUnit.Pixel, imageAttributes);
				}
			}

			return img;
		}
    }
}
