/*
 * Draws a map pushpin with a text balloon beside its icon and a pointer triangle from the icon's
 * anchor to the box. The balloon text is the pin's name, optionally followed by address lines.
 * Those lines come from reverse geocoding the location, or from a search suggestion or geocoded
 * address given to a constructor. Render runs CalculateParameters in the pre-labelling pass, which
 * measures the text and reserves space in the RenderContext with Test/Place. DisplayBalloon then
 * draws in the pass chosen by RenderMode. The two share _txt, _size, _balloonLeft/_balloonTop and
 * _pts, so layout must happen before drawing in each render.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.ImageUtils;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Balloon Pushpin
	/// </summary>
	[Serializable]
	public class BalloonPushPin : DirectionalPushPin, IMapMouseHandler
	{
		/// <summary>
		/// Leaves every address field unset and runs no geocode.
		/// </summary>
		internal BalloonPushPin() { }

		/// <summary>
		/// Defaults to loading the address, so construction triggers a reverse geocode.
		/// </summary>
		public BalloonPushPin(LatLon location)
			: this(location, true) { }

		/// <summary>
		/// With loadAddress false no geocode ever runs, because Initialise returns early while
		/// _loadAddress stays false.
		/// </summary>
		public BalloonPushPin(LatLon location, bool loadAddress)
			: base(location)
		{
			_loadAddress = loadAddress;
			if(loadAddress)
				Initialise();
		}

		public BalloonPushPin(string name, LatLon location)
			: this(location)
		{
			// Location is replaced with a copy and Initialise runs again, so _addressLocation
			// refers to the same object that the Address getter later compares with Location.
			Location = new LatLon(location);
			Initialise();
			_name = name;
		}

		/// <summary>
		/// Fills the address from the suggestion without geocoding; setting _addressLocation to
		/// Location keeps the Address getter from re-geocoding until the pin moves.
		/// </summary>
		public BalloonPushPin(string name, ISearchSuggestion suggestion)
			: base(suggestion.Location)
		{
			Location = new LatLon(suggestion.Location);
			_addressLocation = Location;
			_loadAddress = true;
			_addr = new Address();

			_addr.Country = suggestion.Country;
			_addr.Number = suggestion.StreetNumber;
			_addr.PostalCode = suggestion.PostCode;
			_addr.SubRegions = suggestion.Subregions;
			_addr.Regions = suggestion.Regions;

			var structuredData = suggestion.Address as IStructuredAddressData;
			// A structured address with no street names gets an empty name list and its own
			// regions; otherwise the suggestion's name is used as the single street name entry.
			if(structuredData != null && structuredData.StreetNames.Length == 0)
			{
				_addr.ExtendedNameInfo = new Address.NameInfo[0];
				_addr.SubRegions = structuredData.Subregions;
				_addr.Regions = structuredData.Regions;
			}
			else
				_addr.ExtendedNameInfo = new Address.NameInfo[] {new Address.NameInfo(suggestion.Name)};

			// Turns the assembled address into the Information text shown under the name.
			GotAddress(_addr);

			_name = name;
		}

		/// <summary>
		/// Same as the suggestion constructor, but every field, including a single street name, is
		/// copied straight from the geocoder result.
		/// </summary>
		public BalloonPushPin(string name, GeocodeAddress address)
			: base(address.Location)
		{
			Location = new LatLon(address.Location);
			_addressLocation = Location;
			_loadAddress = true;
			_addr = new Address();

			_addr.Country = address.Country;
			_addr.City = address.City;
			_addr.ExtendedNameInfo = new Address.NameInfo[] {new Address.NameInfo(address.Street)};
			_addr.Number = address.Number;
			_addr.PostalCode = address.PostalCode;
			_addr.Region = address.Region;
			_addr.SubRegions = address.Subregions;

			GotAddress(_addr);

			_name = name;
		}

		/// <summary>
		/// This is not obvious from Graphics.DrawImage
		/// However if we are a stream repository or AlwaysOnTop is true then we will draw on top
		/// </summary>
		public override RenderMode RequiredRendermodes
		{
			// Requests all three passes so Render sees pre-labelling for layout and whichever of
			// Labelling or PostLabelling RenderMode picks for drawing.
			get { return RenderMode.PreLabelling | RenderMode.Labelling | RenderMode.PostLabelling; }
		}

		#region Public

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// ShowBalloon
		/// </summary>
		public bool ShowBalloon
		{
			get { return _showBalloon; }
			set { _showBalloon = value; }
		}

		/// <summary>
		/// Show Information
		/// </summary>
		public bool ShowInformation
		{
			get { return _showInformation; }
			set { _showInformation = value; }
		}

		/// <summary>
		/// AnchorPoint
		/// </summary>
		public Point AnchorPoint
		{
			// Set by CalculateParameters to the icon's balloon anchor in map pixels; stays (0,0)
			// until the first layout.
			get { return _anchorPoint; }
		}

		/// <summary>
		/// Address object for the balloon
		/// </summary>
		public Address Address
		{
			get
			{
				// Re-geocodes lazily only when Location has changed since the address was last
				// loaded.
				if(Location != _addressLocation)
					Initialise();
				return _addr;
			}
		}

		private void Initialise()
		{
			// Recorded before the early return and before geocoding, so a failed or skipped lookup
			// is not retried until the location changes.
			_addressLocation = Location;
			if(!_loadAddress)
				return;
			var addr = GeoCoder.ReverseGeoCodeFull(Location);
			// A null geocode result nulls _addr, but GotAddress then leaves Information holding
			// its previous text.
			_addr = addr != null ? addr.Address : null;
			GotAddress(_addr);
		}

		private void GotAddress(Address address)
		{
			// Joins the formatter's lines with "\n" so MeasureString and DrawString lay them out
			// as separate lines; a null address changes nothing.
			if(address != null)
			{
				var structured = address.GetStructuredAddress();
				var addressLines = AddressFormatter.Default.GetLines(structured, string.Empty);
				Information = string.Join("\n", new System.Collections.Generic.List<string>(addressLines).ToArray());
			}
		}

		/// <summary>
		/// RenderFont
		/// </summary>
		public Font RenderFont
		{
			get { return _font; }
			set { _font = value; }
		}

		/// <summary>
		/// InformationBackgroundColor
		/// </summary>
		public Color InformationBackgroundColor
		{
			get { return _informationBlockColor; }
			set { _informationBlockColor = value; }
		}

		/// <summary>
		/// TitleBackgroundColor
		/// </summary>
		public Color TitleBackgroundColor
		{
			get { return _titleBlockColor; }
			set { _titleBlockColor = value; }
		}

		/// <summary>
		/// TextColor
		/// </summary>
		public Color TextColor
		{
			get { return _textStringColor; }
			set { _textStringColor = value; }
		}

		/// <summary>
		/// BorderColor
		/// </summary>
		public Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; }
		}

		/// <summary>
		/// Set if Auto Abbreviation should take place for the balloon.
		/// if the information does not fit into the space available,
		/// the remove the given information.
		/// </summary>
		public bool AutoAbbreviate
		{
			get { return _autoAbbreviate; }
			set { _autoAbbreviate = value; }
		}

		#endregion

		#region Private

		private static System.Drawing.Rectangle CalculateRectangle(int imageId, int x, int y)
		{
			// Builds an icon-sized rectangle centred on (x, y): a 20x30 icon at (100,100) gives
			// (90,85,20,30). The image from the cache is disposed after reading its size.
			var img = IconCache.GetIcon(imageId);
			var result = new System.Drawing.Rectangle(
				x - img.Width/2, y - img.Height/2, img.Width, img.Height);
			img.Dispose();
			return result;
		}

		private BalloonLocation CalculateBaloonLocation(IMap map, RenderContext rcontext, SizeF balloonSize,
		                                                System.Drawing.Rectangle imageRectangle, int knobHeight, bool forAbbr)
		{
			// The value -1 is a sentinel meaning no position was found; CalculateParameters
			// compares against the same value.
			BalloonLocation preferredLocation = (BalloonLocation) (-1);
			var dims = map.Size;
			// The balloon must fit inside the map with room for the knob and margin, e.g. a 200 px
			// wide map cannot hold a 196 px balloon because 196 + 5 > 200. Only a forced (forAbbr)
			// call continues past this.
			if(dims.Width < balloonSize.Width + KnobWidth || dims.Height < balloonSize.Height + Margin + knobHeight)
			{
				if(!forAbbr)
				{
					_balloonLeft = _balloonTop = 0;
					return preferredLocation;
				}
			}

			// The preferred quadrant is tried first; AlwaysOnTop skips the overlap test so the
			// preferred spot is always taken.
			switch(PreferredLocation)
			{
				case BalloonLocation.NorthEast:
					// North boxes end knobHeight + Margin above the icon's top: icon top 80, knob
					// 15, margin 10, height 40 gives a box top of 80 - 15 - 10 - 40 = 15.
					if(AlwaysOnTop || rcontext.Test(imageRectangle.Right,
						imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height,
						(int) balloonSize.Width, (int) balloonSize.Height))
					{
						rcontext.Place(imageRectangle.Right, imageRectangle.Top - knobHeight - Margin -
						                                     (int) balloonSize.Height, (int) balloonSize.Width,
						               (int) balloonSize.Height);
						_balloonTop = imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height;
						_balloonLeft = imageRectangle.Right;
						return BalloonLocation.NorthEast;
					}
					break;
				case BalloonLocation.NorthWest:
					if(AlwaysOnTop || rcontext.Test(imageRectangle.Left - (int) balloonSize.Width,
						imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height,
						(int) balloonSize.Width, (int) balloonSize.Height))
					{
						rcontext.Place(imageRectangle.Left - (int) balloonSize.Width, imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height, (int) balloonSize.Width, (int) balloonSize.Height);
						_balloonTop = imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height;
						_balloonLeft = imageRectangle.Left - (int) balloonSize.Width;
						return BalloonLocation.NorthWest;
					}
					break;
				case BalloonLocation.SouthEast:
					if(AlwaysOnTop || rcontext.Test(imageRectangle.Right,
						imageRectangle.Bottom + knobHeight + Margin, (int) balloonSize.Width,
						(int) balloonSize.Height))
					{
						rcontext.Place(imageRectangle.Right, imageRectangle.Bottom + knobHeight + Margin,
						               (int) balloonSize.Width, (int) balloonSize.Height);
						_balloonTop = imageRectangle.Bottom + knobHeight + Margin;
						_balloonLeft = imageRectangle.Right;
						return BalloonLocation.SouthEast;
					}
					break;
				case BalloonLocation.SouthWest:
					if(AlwaysOnTop || rcontext.Test(imageRectangle.Left - (int) balloonSize.Width,
						imageRectangle.Bottom + knobHeight + Margin, (int) balloonSize.Width,
						(int) balloonSize.Height))
					{
						rcontext.Place(imageRectangle.Left - (int) balloonSize.Width,
						               imageRectangle.Bottom + knobHeight + Margin, (int) balloonSize.Width,
						               (int) balloonSize.Height);
						_balloonTop = imageRectangle.Bottom + knobHeight + Margin;
						_balloonLeft = imageRectangle.Left - (int) balloonSize.Width;
						return BalloonLocation.SouthWest;
					}
					break;
			}

			// Fallback order is NE, NW, SE, SW; each takes the first free spot and reserves it
			// with Place so later labels avoid it.
			if(rcontext.Test(imageRectangle.Right, imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height,
				(int) balloonSize.Width, (int) balloonSize.Height))
			{
				rcontext.Place(imageRectangle.Right,
				               imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height,
				               (int) balloonSize.Width, (int) balloonSize.Height);
				_balloonTop = imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height;
				_balloonLeft = imageRectangle.Right;
				return BalloonLocation.NorthEast;
			}

			if(rcontext.Test(imageRectangle.Left - (int) balloonSize.Width,
				imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height,
				(int) balloonSize.Width, (int) balloonSize.Height))
			{
				rcontext.Place(imageRectangle.Left - (int) balloonSize.Width, imageRectangle.Top - knobHeight - Margin -
				                                                             (int) balloonSize.Height, (int) balloonSize.Width,
				               (int) balloonSize.Height);
				_balloonTop = imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height;
				_balloonLeft = imageRectangle.Left - (int) balloonSize.Width;
				return BalloonLocation.NorthWest;
			}

			if(rcontext.Test(imageRectangle.Right,
				imageRectangle.Bottom + knobHeight + Margin, (int) balloonSize.Width, (int) balloonSize.Height))
			{
				rcontext.Place(imageRectangle.Right, imageRectangle.Bottom + knobHeight + Margin,
				               (int) balloonSize.Width, (int) balloonSize.Height);
				_balloonTop = imageRectangle.Bottom + knobHeight + Margin;
				_balloonLeft = imageRectangle.Right;
				return BalloonLocation.SouthEast;
			}

			if(rcontext.Test(imageRectangle.Left - (int) balloonSize.Width,
				imageRectangle.Bottom + knobHeight + Margin, (int) balloonSize.Width, (int) balloonSize.Height))
			{
				rcontext.Place(imageRectangle.Left - (int) balloonSize.Width,
				               imageRectangle.Bottom + knobHeight + Margin, (int) balloonSize.Width,
				               (int) balloonSize.Height);
				_balloonTop = imageRectangle.Bottom + knobHeight + Margin;
				_balloonLeft = imageRectangle.Left - (int) balloonSize.Width;
				return BalloonLocation.SouthWest;
			}

			// A forced call that found no free spot still places the balloon north-east,
			// overlapping whatever is there.
			if(forAbbr)
			{
				rcontext.Place(imageRectangle.Right, imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height,
				               (int) balloonSize.Width, (int) balloonSize.Height);
				_balloonTop = imageRectangle.Top - knobHeight - Margin - (int) balloonSize.Height;
				_balloonLeft = imageRectangle.Right;
				return BalloonLocation.NorthEast;
			}
			
			// Zero coordinates with the sentinel tell CalculateParameters that placement failed.
			_balloonTop = _balloonLeft = 0;
			return preferredLocation;
		}

		/// <summary>
		/// Display Balloon location
		/// </summary>
		public BalloonLocation DisplayLocation
		{
			get { return _displayLocation; }
		}

		/// <summary>
		/// Measures the text using a wrap width of half the map width (150 for maps under 300 px,
		/// e.g. 800 px gives 400), finds a balloon position, then computes the pointer triangle and
		/// reserves its bounds.
		/// </summary>
		private void CalculateParameters(Graphics graphics, IMap map, RenderContext rcontext)
		{
			// minimum size of the textbox.
			int minTextWidth = map.Size.Width < 300 ? 150 : map.Size.Width/2;

			if(!ShowBalloon)
				return;

			// The cached icon rectangle may be empty, in which case it is derived from the icon
			// image itself.
			_rect = IconCache.Rectangle(Icon, px, py);
			if(_rect.Width == 0 || _rect.Height == 0)
				_rect = CalculateRectangle(Icon, px, py);
			// Distance from the icon rectangle's centre down to the pin point: rect Y 70, height
			// 20, py 100 gives 100 - 70 - 10 = 20.
			int knobHeight = py - _rect.Y - _rect.Height/2;
			BalloonLocation AutoAbbrLocation = (BalloonLocation) (-1);
			_txt = new StringBuilder();
			_size = new SizeF();
			_namesize = new SizeF();
			_displayLocation = AutoAbbrLocation;
			// ShowInformation is saved here because the abbreviation loop clears it; the finally
			// block restores it.
			_former = _showInformation;
			try
			{
				// Runs a second pass only when information was shown; the first tries name plus
				// address, the second retries with the name alone.
				for(int iter = 0; iter < (_former ? 2 : 1); iter++)
				{
					_txt = new StringBuilder(Name);
					using(StringFormat sf_near = SetStringFormat())
					{
						// Name-only height is kept so DisplayBalloon can size the title band.
						_namesize = graphics.MeasureString(_txt.ToString(), _font, minTextWidth, sf_near);
						if(_showInformation && Information != null && Information.Trim().Length > 0)
						{
							_txt.Append("\n");
							_txt.Append(Information);
						}
						_size = graphics.MeasureString(_txt.ToString(), _font, minTextWidth, sf_near);
						// Rounded up to whole pixels because placement and drawing use int
						// coordinates.
						_size.Width = (float) Math.Ceiling(_size.Width);
						_size.Height = (float) Math.Ceiling(_size.Height);
					}

					// When information is shown the knob height is padded by 20 pixels, pushing
					// the box further from the icon.
					_displayLocation = CalculateBaloonLocation(map, rcontext, _size, _rect,
					                                           _showInformation ? (20 + knobHeight) : knobHeight, false);
					// No free spot and abbreviation allowed: drop the address and retry with just
					// the name.
					if(DisplayLocation == AutoAbbrLocation && _autoAbbreviate)
					{
						_showInformation = false;
						continue;
					}
					break;
				}
				// Still unplaced: rebuild the text (address included only when auto-abbreviation
				// is off) and force placement.
				if(DisplayLocation == AutoAbbrLocation)
				{
					_showInformation = _former;
					_txt = new StringBuilder(Name);

					using(StringFormat sf_near = SetStringFormat())
					{
						_namesize = graphics.MeasureString(Name, _font, minTextWidth, sf_near);
						if(_showInformation && !_autoAbbreviate && Information != null && Information.Trim().Length > 0)
						{
							_txt.Append("\n");
							_txt.Append(Information);
						}

						_size = graphics.MeasureString(_txt.ToString(), _font, minTextWidth, sf_near);
						_size.Width = (float) Math.Ceiling(_size.Width);
						_size.Height = (float) Math.Ceiling(_size.Height);
					}
					_displayLocation = CalculateBaloonLocation(map, rcontext, _size, _rect,
					                                           _showInformation ? (20 + knobHeight) : knobHeight, true);
				}

				if(DisplayLocation == AutoAbbrLocation)
					_size.Width = Screen.PrimaryScreen.Bounds.Width;


				// The icon supplies an anchor offset for the chosen quadrant, relative to the icon
				// rectangle's top-left.
				Point p = IconCache.GetBalloonAnchor(Icon, DisplayLocation);

				_anchorPoint.X = _rect.Left + p.X;
				_anchorPoint.Y = _rect.Top + p.Y;

				int x1, x2, y1, y2;

				// Box entirely above or below the icon: the pointer base is a 15 px span on the
				// box edge facing the icon. For a 100 px wide box it spans 15..30 from the left on
				// east boxes and 70..85 on west boxes.
				if(_balloonTop > _rect.Bottom || _balloonTop + _size.Height < _rect.Top)
				{
					if(_balloonLeft > _rect.Left)
					{
						x2 = _size.Width > 30 ? 30 : (int) _size.Width;
						x1 = x2 > 15 ? (x2 - 15) : 0;
					}
					else
					{
						x2 = _size.Width > 30 ? (int) _size.Width - 15 : (int) _size.Width;
						x1 = x2 > 15 ? (x2 - 15) : 0;
					}

					x2 += _balloonLeft;
					x1 += _balloonLeft;

					if(_balloonTop < _rect.Top)
						y1 = y2 = _balloonTop + (int) _size.Height;
					else
						y1 = y2 = _balloonTop;
				}
				else
				{
					// Box beside the icon: the base is a 5 px vertical segment on the box side
					// facing the icon.
					if(_balloonLeft < _rect.Left)
						x1 = x2 = _balloonLeft + (int) _size.Width;
					else
						x1 = x2 = _balloonLeft;

					y1 = _balloonTop;
					y2 = _balloonTop + 5;
				}

				_pts = new Point[3];
				_pts[0] = _anchorPoint;
				_pts[1] = new Point(x1, y1);
				_pts[2] = new Point(x2, y2);

				// Bounding box of the triangle, reserved below so labels do not overlap the
				// pointer.
				int left = _pts[0].X;
				int top = _pts[0].Y;
				int right = _pts[0].X;
				int bottom = _pts[0].Y;

				for(int i = 1; i < 3; i++)
				{
					left = left < _pts[i].X ? left : _pts[i].X;
					top = top < _pts[i].Y ? top : _pts[i].Y;
					right = right > _pts[i].X ? right : _pts[i].X;
					bottom = bottom > _pts[i].Y ? bottom : _pts[i].Y;
				}

				rcontext.Place(left, top, right - left, bottom - top);
			}
			finally
			{
				// Restores the flag even if measuring or placement throws.
				_showInformation = _former;
			}
		}

		/// <summary>
		/// Returns a new StringFormat each time; callers dispose it, and the same settings are used
		/// to measure and to draw.
		/// </summary>
		private static StringFormat SetStringFormat()
		{
			return new StringFormat
			       	{
			       		Trimming = StringTrimming.None,
			       		Alignment = StringAlignment.Near,
			       		LineAlignment = StringAlignment.Near
			       	};
		}

		protected virtual void DisplayBalloon(Graphics graphics, IMap map, RenderContext rc)
		{
			// Nothing is drawn until CalculateParameters has produced text.
			if(!ShowBalloon || _txt == null || _txt.Length == 0)
				return;

			try
			{
				int alpha = 255;
				// 255 << 24 sets every alpha bit, so both fills are fully opaque whatever alpha
				// the chosen colours had.
				using(Brush backgroundBrush = new SolidBrush(Color.FromArgb(alpha << 24 | _informationBlockColor.ToArgb())))
					using(Brush titleBrush = new SolidBrush(Color.FromArgb(alpha << 24 | _titleBlockColor.ToArgb() & 0xFFFFFF)))
						if(_showInformation)
						{
							BalloonBox = new System.Drawing.Rectangle(_balloonLeft, _balloonTop, (int) _size.Width, (int) _size.Height);
							graphics.FillRectangle(backgroundBrush, BalloonBox);
							// The title band height reduces to the measured name height: box
							// height 60 with name height 15 gives 15.
							graphics.FillRectangle(
								titleBrush, _balloonLeft, _balloonTop, (int) _size.Width,
								(int) (_size.Height*(_namesize.Height/_size.Height)));
						}
						else
						{
							// Name-only balloons are filled entirely in the title colour.
							BalloonBox = new System.Drawing.Rectangle(_balloonLeft, _balloonTop, (int) _size.Width, (int) _size.Height);
							graphics.FillRectangle(titleBrush, BalloonBox);
						}

				// The first point type byte is 0, which starts the figure, and the others are 1,
				// which mark line segments, so the path is the pointer triangle filled with the
				// information colour.
				using(GraphicsPath gp = new GraphicsPath(_pts, new byte[] {0, 1, 1}))
				{
					graphics.FillPath(new SolidBrush(_informationBlockColor), gp);
				}

				using(Pen borderPen = new Pen(_borderColor))
					using(Pen backgroundPen = new Pen(_informationBlockColor))
						using(Brush stringBrush = new SolidBrush(_textStringColor))
							using(StringFormat sf_near = SetStringFormat())
							{
								System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(_balloonLeft, _balloonTop, (int) _size.Width, (int) _size.Height);

								graphics.DrawRectangle(borderPen, rectangle);

								// Drawn in the background colour over the box border so the
								// pointer joins the box with no border line at the joint.
								graphics.DrawLine(backgroundPen, _pts[1].X, _pts[1].Y, _pts[2].X, _pts[2].Y);

								// Only the two sides from the anchor get border lines, completing
								// the pointer outline.
								graphics.DrawLine(borderPen, _pts[0].X, _pts[0].Y, _pts[1].X, _pts[1].Y);
								graphics.DrawLine(borderPen, _pts[0].X, _pts[0].Y, _pts[2].X, _pts[2].Y);

								graphics.DrawString(_txt.ToString(), _font, stringBrush, rectangle, sf_near);
							}
			}
			finally
			{
				// Resets ShowInformation to the value saved during layout.
				_showInformation = _former;
			}
		}

		#endregion

		#region Render

		public override void Render(Graphics graphics, RenderContext rc)
		{
			// The base class draws the pin itself; layout and balloon drawing happen only while
			// the location is inside the map.
			base.Render(graphics, rc);

			if(rc.Mode == RenderMode.PreLabelling && rc.Map.Contains(Location))
				CalculateParameters(graphics, rc.Map, rc);

			if(rc.Mode == this.RenderMode && rc.Map.Contains(Location))
				DisplayBalloon(graphics, rc.Map, rc);
		}

		internal override RenderMode RenderMode
		{
			get
			{
				// Drawn in the labelling pass normally, and after labelling when AlwaysOnTop is
				// set or the thread's repository is a GeoStreamRepository.
				if(!AlwaysOnTop && !(Repository.CurrentThreadRepository is GeoStreamRepository))
					return Zennetia.GeoBase.RenderMode.Labelling;
				return Zennetia.GeoBase.RenderMode.PostLabelling;
			}
		}

		#endregion

		#region IClickable Implementation

		/// <summary>
		/// Set if clicking the balloon should be detected
		/// </summary>
		public bool DetectBalloonClick
		{
			// Off by default, so only clicks on the icon count.
			get; set;
		}

		/// <summary>
		/// Hit Test for input X and Y coordinates with respect to the input map
		/// </summary>
		public IMapMouseHandler HitTest(int x, int y, IMap aMap)
		{
			if(aMap == null)
				throw new ArgumentNullException("aMap");

			if(!aMap.Contains(Location))
				return null;

			// The icon is hit-tested at a fresh projection of the location; the balloon test uses
			// BalloonBox from the most recent draw.
			int px, py;
			aMap.LatLontoXY(out px, out py, Location);

			if(IconCache.Rectangle(Icon, px, py).Contains(x, y))
				return this;
			if(this.DetectBalloonClick && BalloonBox.Contains(new Point(x, y)))
				return this;
			return null;
		}

		public MapMouseEventsHandler MapMouseEventsHandler
		{
			get
			{
				// One handler per pin instance.
				return _mapMouseEventsHandler;
			}
		}

		#endregion IClickable Implementation

		/// <summary>
		/// Top-left of the balloon box in map pixels, set by CalculateBaloonLocation and zero when
		/// placement fails.
		/// </summary>
		private int _balloonLeft;
		private int _balloonTop;
		/// <summary>
		/// Measured balloon size, rounded up to whole pixels.
		/// </summary>
		private SizeF _size;
		private System.Drawing.Rectangle _rect;
		private StringBuilder _txt;
		/// <summary>
		/// ShowInformation as it was before the abbreviation loop.
		/// </summary>
		private bool _former;
		private SizeF _namesize;
		/// <summary>
		/// Pointer triangle: anchor point, then the two base points on the box edge.
		/// </summary>
		private Point[] _pts;
		/// <summary>
		/// Box from the last draw, used by HitTest; empty until the balloon is drawn.
		/// </summary>
		internal System.Drawing.Rectangle BalloonBox;
		private bool _loadAddress;
		/// <summary>
		/// Quadrant tried first; the fixed NE, NW, SE, SW order follows if it is taken.
		/// </summary>
		public BalloonLocation PreferredLocation;
		private string _name;
		private bool _showBalloon = true;
		private bool _showInformation = true;
		private Point _anchorPoint = new Point(0, 0);
		/// <summary>
		/// Address lines separated by "\n", appended under the name when ShowInformation is set.
		/// </summary>
		public string Information;
		private Address _addr;
		/// <summary>
		/// Location for which _addr was last loaded; the Address getter compares against it.
		/// </summary>
		private LatLon _addressLocation;
		private BalloonLocation _displayLocation;

		private Font _font = new Font("Arial", 8, FontStyle.Regular);
		private Color _informationBlockColor = Color.White;
		private Color _titleBlockColor = Color.LightGray;
		private Color _textStringColor = Color.Black;
		private Color _borderColor = Color.Black;
		
		private bool _autoAbbreviate = true;

		/// <summary>
		/// Only KnobWidth and Margin feed layout: the fit check and the gap between knob and box.
		/// </summary>
		const int KnobWidth = 5;
		const int ArrowWidth = 5;
		const int Margin = 10;

		/// <summary>
		/// Excluded from serialization, so a deserialized pin does not carry it.
		/// </summary>
		[NonSerialized]
		private MapMouseEventsHandler _mapMouseEventsHandler = new MapMouseEventsHandler();
	}
}
