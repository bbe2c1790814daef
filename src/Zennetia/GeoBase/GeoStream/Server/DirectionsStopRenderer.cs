using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Draws a route's line and a marker on one of its stops, before the labels.
    /// </summary>
    internal class DirectionsStopRenderer : IMapRenderer
    {
        private readonly LatLon[] points;
        private readonly int stop;

        /// <summary>
        /// stop is 0 for the start, 1 for the end.
        /// </summary>
        internal DirectionsStopRenderer(Directions directions, int stop)
        {
            if (stop < 0 || stop > 1)
                throw new ArgumentOutOfRangeException("stop");
            points = directions.Points;
            this.stop = stop;
        }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PreLabelling; }
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            if (rc.Mode != RenderMode.PreLabelling || points.Length == 0)
                return;
            int scale = rc.Map.DisplayScale;
            var pixels = new Point[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                int x, y;
                rc.Map.LatLontoXY(out x, out y, points[i]);
                pixels[i] = new Point(x, y);
            }
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            if (pixels.Length > 1)
            {
                using (var pen = new Pen(Color.FromArgb(200, 0, 90, 255), 5 * scale) { LineJoin = LineJoin.Round })
                {
                    graphics.DrawLines(pen, pixels);
                }
            }
            Point marker = stop == 0 ? pixels[0] : pixels[pixels.Length - 1];
            int radius = 6 * scale;
            using (var brush = new SolidBrush(stop == 0 ? Color.Green : Color.Red))
            {
                graphics.FillEllipse(brush, marker.X - radius, marker.Y - radius, 2 * radius, 2 * radius);
            }
            using (var pen = new Pen(Color.White, scale))
            {
                graphics.DrawEllipse(pen, marker.X - radius, marker.Y - radius, 2 * radius, 2 * radius);
            }
        }
    }
}
