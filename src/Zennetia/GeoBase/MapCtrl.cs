using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ServerMap = Zennetia.GeoBase.GeoStream.Server.Map;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The WinForms map control: paints the map of its Renderer (view maths and drawing by
    /// GeoStream.Server.Map) and keeps the map's size with the control's.
    /// </summary>
    public class MapCtrl : UserControl, IMap
    {
        private readonly ServerMap map = new ServerMap(new Size(1, 1));

        public MapCtrl()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>How long the last map took to draw.</summary>
        public TimeSpan LastMapTime { get; private set; }

        public MapPerspective Perspective { get { return map.Perspective; } set { map.Perspective = value; Invalidate(); } }
        public bool Busy { get { return map.Busy; } }
        public double Heading { get { return map.Heading; } set { map.Heading = value; Invalidate(); } }
        public bool RenderLabels { get { return map.RenderLabels; } set { map.RenderLabels = value; } }
        public LatLon Center { get { return map.Center; } set { map.Center = value; Invalidate(); } }
        public new Size Size { get { return base.Size; } set { base.Size = value; } }
        public bool Projected { get { return map.Projected; } set { map.Projected = value; } }
        public double Zoom { get { return map.Zoom; } set { map.Zoom = value; Invalidate(); } }
        public double PixelSizeMiles { get { return map.PixelSizeMiles; } }
        public double PixelSizeMeters { get { return map.PixelSizeMeters; } }
        public int DisplayScale { get { return map.DisplayScale; } }
        public double MapScale { get { return map.MapScale; } }
        public IMapRenderer Renderer { get { return map.Renderer; } set { map.Renderer = value; Invalidate(); } }
        public bool Satellite { get { return map.Satellite; } set { map.Satellite = value; } }
        public string SatelliteLayerName { get { return map.SatelliteLayerName; } set { map.SatelliteLayerName = value; } }
        public MapQuality MapQuality { get { return map.MapQuality; } set { map.MapQuality = value; } }
        public MapStyle Style { get { return map.Style; } set { map.Style = value; } }
        public string StyleName { get { return map.StyleName; } set { map.StyleName = value; } }
        public double MinZoom { get { return map.MinZoom; } set { map.MinZoom = value; } }
        public double MaxZoom { get { return map.MaxZoom; } set { map.MaxZoom = value; } }

        public Image GetMap()
        {
            return map.GetMap();
        }

        public Image GetMap(bool isAsync, MapProgress progressDelegate, out bool done)
        {
            return map.GetMap(isAsync, progressDelegate, out done);
        }

        public void CancelAsync()
        {
            map.CancelAsync();
        }

        public void LatLontoXY(out int x, out int y, LatLon loc)
        {
            map.LatLontoXY(out x, out y, loc);
        }

        public LatLon XYtoLatLon(int x, int y)
        {
            return map.XYtoLatLon(x, y);
        }

        public BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2)
        {
            return map.XYtoBoundingBox(x1, y1, x2, y2);
        }

        public BoundingBox GetBoundingBox()
        {
            return map.GetBoundingBox();
        }

        public bool Contains(LatLon aPoint)
        {
            return map.Contains(aPoint);
        }

        public void ZoomToBoundingBox(BoundingBox abox, int buffer)
        {
            map.ZoomToBoundingBox(abox, buffer);
            Invalidate();
        }

        public void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer)
        {
            map.ZoomToBoundingBox(abox, buffer);
            Invalidate();
        }

        public bool SetProperty(string name, object prop_value)
        {
            return map.SetProperty(name, prop_value);
        }

        /// <summary>Runs action on the control's thread.</summary>
        public IAsyncResult BeginInvoke(Action action)
        {
            return BeginInvoke((Delegate)action);
        }

        protected override void OnResize(EventArgs e)
        {
            map.Size = new Size(Math.Max(1, ClientSize.Width), Math.Max(1, ClientSize.Height));
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Stopwatch watch = Stopwatch.StartNew();
            using (Image image = map.GetMap())
                e.Graphics.DrawImageUnscaled(image, 0, 0);
            LastMapTime = watch.Elapsed;
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                map.Dispose();
            base.Dispose(disposing);
        }
    }
}
