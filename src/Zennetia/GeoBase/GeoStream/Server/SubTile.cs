namespace Zennetia.GeoBase.GeoStream.Server
{
	using System;
	using Zennetia.GeoBase.Util;
	using App.Geocoding;

	/// <summary>
	/// A Sub Tile is a fragment of a tile that got data from
	/// multiple Tile Sources
	/// </summary>
	public class SubTile : IDisposable
	{
		/// <summary>
		/// Horizontal position of this SubTile in its Basemap Layer.
		/// </summary>
		public int X;
		/// <summary>
		/// Vertical position of this SubTile in its Basemap Layer
		/// </summary>
		public int Y;
		/// <summary>
		/// The BasemapLayer that this SubTile links to.
		/// </summary>
		public BasemapLayer BasemapLayer;

		/// <summary>
		/// Fetched at most once through the delegate given to the constructor.
		/// </summary>
		private DeferredValue<ITileImage> imageLazy;
		private bool hasImage;

		/// <summary>
		/// Initializes a new SubTile.
		/// </summary>
		/// <param name="x"><see cref="X"/></param>
		/// <param name="y"><see cref="Y"/></param>
		/// <param name="basemapLayer"><see cref="BasemapLayer"/></param>
		/// <param name="del">Delegate used to obtain the image when it is first requested.</param>
		public SubTile(int x, int y, BasemapLayer basemapLayer,
			GetTileImageDelegate del)
		{
			this.X = x;
			this.Y = y;
			this.BasemapLayer = basemapLayer;
			// The lambda reads X, Y and BasemapLayer when the image is first requested, not at
			// construction, so changes to these public fields before that point change which image
			// is fetched.
			this.imageLazy = new DeferredValue<ITileImage>(new Function<ITileImage>(() =>
				del(this.X, this.Y, this.BasemapLayer)));
		}

		/// <summary>
		/// Gets the Image related to this SubTile.
		/// </summary>
		public ITileImage Image
		{
			get
			{
				var image = this.imageLazy.GetValue();
				// The flag is set only after GetValue returns, so if the delegate throws, HasImage
				// stays false and Dispose skips the image.
				this.hasImage = true;
				return image;
			}
		}

		/// <summary>
		/// Returns whether or not this SubTile is populated with an image.
		/// </summary>
		public bool HasImage
		{
			get { return this.hasImage; }
		}

		/// <summary>
		/// Disposes of this SubTile.
		/// </summary>
		public void Dispose()
		{
			// HasImage is set only by the Image getter, so a SubTile whose image was never
			// requested is disposed without calling the delegate; reading Image here returns the
			// already fetched value.
			if (this.HasImage)
				this.Image.Dispose();
		}

		/// <summary>
		/// Delegate for obtaining a Tile using the specified arguments.
		/// </summary>
		/// <param name="x">Horizontal Position</param>
		/// <param name="y">Vertical Position</param>
		/// <param name="basemapLayer">Basemap Layer</param>
		/// <returns>The tile image.</returns>
		public delegate ITileImage GetTileImageDelegate(int x, int y,
			BasemapLayer basemapLayer);

		/// <summary>
		/// Whether the result was sourced from persistent storage
		/// </summary>
		public bool HasPersistentCacheEntry = false;
	}
}
