using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Draws the movement as an arrow: in along the inbound link, out along the outbound link.</summary>
    public class MovementRenderer : IMapRenderer
    {
        public MovementRenderer()
        {
            Color = Color.Yellow;
        }

        public Movement Movement { get; set; }

        public Color Color { get; set; }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.PostLabelling; }
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            Movement movement = Movement;
            if (movement == null || movement.Dir == null)
                return;
            var points = new List<LatLon>(movement.Dir.FirstLink.points);
            foreach (LatLon p in movement.Dir.LastLink.points)
                if (points.Count == 0 || points[points.Count - 1] != p)
                    points.Add(p);
            if (points.Count < 2)
                return;
            var pixels = new Point[points.Count];
            int x, y;
            for (int i = 0; i < pixels.Length; i++)
            {
                rc.Map.LatLontoXY(out x, out y, points[i]);
                pixels[i] = new Point(x, y);
            }
            using (var pen = new Pen(Color, 6) { EndCap = LineCap.ArrowAnchor, LineJoin = LineJoin.Round })
                graphics.DrawLines(pen, pixels);
        }
    }
}
