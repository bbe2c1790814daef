using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// An off-screen map: the view maths of IMap (Mercator, or plain latitude/longitude when not
    /// Projected, turned by Heading) and a render that runs the Renderer through each pass.
    /// Zoom is the width of the view in miles. ClipBorderPixels widens the rendered image by that
    /// many pixels on every side at the same scale, and Size includes that border.
    /// </summary>
    public class Map : IMap, IDisposable
    {
        private const double MetersPerMile = 1609.344;
        private const double EarthRadius = 6378137;
        private static readonly RenderMode[] Passes =
            { RenderMode.PreMap, RenderMode.PreLabelling, RenderMode.Labelling, RenderMode.PostLabelling };

        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        private LatLon _center;
        private Size _size;
        private double _zoom = 10;
        private double _minZoom;
        private double _maxZoom;
        private volatile bool _busy;
        private volatile bool _cancel;

        public Map(Size size)
            : this(size, null, 1)
        {
        }

        /// <summary>
        /// mapObject is the engine behind the map (a renderer or an image provider).
        /// </summary>
        public Map(Size size, object mapObject, int displayScale)
        {
            _size = size;
            MapObject = mapObject;
            DisplayScale = Math.Max(1, displayScale);
            Projected = true;
            RenderLabels = true;
            ShouldRenderCopyright = true;
            MapQuality = MapQuality.Good;
        }

        public object MapObject { get; private set; }

        public int ClipBorderPixels { get; set; }

        public bool IsTileMapper { get; set; }

        public bool ShouldRenderCopyright { get; set; }

        public MapPerspective Perspective { get; set; }

        public double Heading { get; set; }

        public bool RenderLabels { get; set; }

        public LatLon Center
        {
            get { return _center; }
            set { _center = value; }
        }

        public Size Size
        {
            get { return new Size(_size.Width + 2 * ClipBorderPixels, _size.Height + 2 * ClipBorderPixels); }
            set { _size = value; }
        }

        public bool Projected { get; set; }

        public double Zoom
        {
            get { return _zoom; }
            set
            {
                double zoom = value;
                if (_minZoom > 0 && zoom < _minZoom)
                    zoom = _minZoom;
                if (_maxZoom > 0 && zoom > _maxZoom)
                    zoom = _maxZoom;
                if (zoom > 0)
                    _zoom = zoom;
            }
        }

        public double MinZoom
        {
            get { return _minZoom; }
            set
            {
                if (value >= PixelSizeMiles / 2)
                    _minZoom = value;
            }
        }

        public double MaxZoom
        {
            get { return _maxZoom; }
            set
            {
                if (value >= PixelSizeMiles / 2)
                    _maxZoom = value;
            }
        }

        public double PixelSizeMiles
        {
            get { return _zoom / Math.Max(1, _size.Width); }
        }

        public double PixelSizeMeters
        {
            get { return PixelSizeMiles * MetersPerMile; }
        }

        public int DisplayScale { get; private set; }

        /// <summary>
        /// The scale denominator at 96 dots per inch, times the display scale.
        /// </summary>
        public double MapScale
        {
            get { return PixelSizeMeters / (0.0254 / 96 / DisplayScale); }
        }

        public IMapRenderer Renderer { get; set; }

        public bool Satellite { get; set; }

        public string SatelliteLayerName { get; set; }

        public MapQuality MapQuality { get; set; }

        public MapStyle Style { get; set; }

        public string StyleName { get; set; }

        public bool Busy
        {
            get { return _busy; }
        }

        public void CancelAsync()
        {
            _cancel = true;
        }

        public bool SetProperty(string name, object prop_value)
        {
            if (name == null)
                return false;
            lock (_properties)
                _properties[name] = prop_value;
            return true;
        }

        public Image GetMap()
        {
            _busy = true;
            _cancel = false;
            try
            {
                Size size = Size;
                var image = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                using (Graphics graphics = Graphics.FromImage(image))
                {
                    graphics.Clear(Style == null || Style.Name == MapStyle.TransparentStyle.Name ? Color.Transparent : Color.White);
                    IMapRenderer renderer = Renderer;
                    if (renderer != null)
                    {
                        var rc = new RenderContext(this);
                        foreach (RenderMode pass in Passes)
                        {
                            if (_cancel)
                                break;
                            if ((renderer.RequiredRendermodes & pass) == RenderMode.None)
                                continue;
                            rc.Mode = pass;
                            renderer.Render(graphics, rc);
                        }
                    }
                }
                return image;
            }
            finally
            {
                _busy = false;
            }
        }

        /// <summary>
        /// Renders at once; done is true unless CancelAsync stopped the render.
        /// </summary>
        public Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done)
        {
            Image image = GetMap();
            done = !_cancel;
            if (progressDelegate != null)
                progressDelegate(this, done);
            return image;
        }

        public void LatLontoXY(out int x, out int y, LatLon loc)
        {
            double dx = (ProjectX(loc) - ProjectX(_center)) / ProjectedMetersPerPixel;
            double dy = (ProjectY(_center) - ProjectY(loc)) / ProjectedMetersPerPixel;
            double angle = -Heading * Math.PI / 180;
            Size size = Size;
            x = (int)Math.Round(dx * Math.Cos(angle) - dy * Math.Sin(angle) + size.Width / 2d);
            y = (int)Math.Round(dx * Math.Sin(angle) + dy * Math.Cos(angle) + size.Height / 2d);
        }

        public LatLon XYtoLatLon(int x, int y)
        {
            Size size = Size;
            double sx = x - size.Width / 2d, sy = y - size.Height / 2d;
            double angle = Heading * Math.PI / 180;
            double dx = sx * Math.Cos(angle) - sy * Math.Sin(angle);
            double dy = sx * Math.Sin(angle) + sy * Math.Cos(angle);
            double px = ProjectX(_center) + dx * ProjectedMetersPerPixel;
            double py = ProjectY(_center) - dy * ProjectedMetersPerPixel;
            double lat = Projected ? Math.Atan(Math.Sinh(py / EarthRadius)) : py / EarthRadius;
            return new LatLon(lat * 180 / Math.PI, px / EarthRadius * 180 / Math.PI);
        }

        public BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2)
        {
            return new BoundingBox(XYtoLatLon(x1, y1), XYtoLatLon(x2, y1), XYtoLatLon(x1, y2), XYtoLatLon(x2, y2));
        }

        public BoundingBox GetBoundingBox()
        {
            Size size = Size;
            return XYtoBoundingBox(0, 0, size.Width, size.Height);
        }

        public bool Contains(LatLon aPoint)
        {
            int x, y;
            LatLontoXY(out x, out y, aPoint);
            Size size = Size;
            return x >= 0 && y >= 0 && x < size.Width && y < size.Height;
        }

        public void ZoomToBoundingBox(BoundingBox abox, int buffer)
        {
            ZoomToBoundingBox(abox, new MapBuffer(buffer));
        }

        /// <summary>
        /// Fits the box into the view less the buffer on each side, and centres it in that part.
        /// </summary>
        public void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer)
        {
            LatLon center = abox.Center;
            LatLon bl = abox.BottomLeft, tr = abox.TopRight;
            double widthMiles = new LatLon(center.Lat, bl.Lon).DistanceTo(new LatLon(center.Lat, tr.Lon), DistanceUnit.MILES);
            double heightMiles = new LatLon(bl.Lat, center.Lon).DistanceTo(new LatLon(tr.Lat, center.Lon), DistanceUnit.MILES);
            int freeWidth = Math.Max(1, _size.Width - buffer.Left - buffer.Right);
            int freeHeight = Math.Max(1, _size.Height - buffer.Top - buffer.Bottom);
            double milesPerPixel = Math.Max(widthMiles / freeWidth, heightMiles / freeHeight);
            Center = center;
            if (milesPerPixel > 0)
                Zoom = milesPerPixel * Math.Max(1, _size.Width);
            Size size = Size;
            Center = XYtoLatLon(size.Width / 2 - (buffer.Left - buffer.Right) / 2,
                                size.Height / 2 - (buffer.Top - buffer.Bottom) / 2);
        }

        public void Dispose()
        {
            var disposable = MapObject as IDisposable;
            if (disposable != null)
                disposable.Dispose();
        }

        private double ProjectedMetersPerPixel
        {
            get
            {
                double scale = Projected ? Math.Max(0.01, Math.Cos(_center.Lat * Math.PI / 180)) : 1;
                return PixelSizeMeters / scale;
            }
        }

        private static double ProjectX(LatLon loc)
        {
            return EarthRadius * loc.Lon * Math.PI / 180;
        }

        private double ProjectY(LatLon loc)
        {
            double lat = Math.Max(-85, Math.Min(85, loc.Lat)) * Math.PI / 180;
            return Projected ? EarthRadius * Math.Log(Math.Tan(Math.PI / 4 + lat / 2)) : EarthRadius * lat;
        }
    }
}
