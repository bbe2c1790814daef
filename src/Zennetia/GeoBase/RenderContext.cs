using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// The state of one map render handed to each IMapRenderer: the map, the current pass, and the
    /// screen rectangles already reserved, so labels and icons placed later avoid them.
    /// </summary>
    public class RenderContext
    {
        private readonly List<KeyValuePair<System.Drawing.Rectangle, RenderMask>> _placed =
            new List<KeyValuePair<System.Drawing.Rectangle, RenderMask>>();

        public RenderContext(IMap map)
        {
            Map = map;
        }

        public IMap Map { get; private set; }

        public RenderMode Mode { get; set; }

        /// <summary>
        /// True when the rectangle overlaps nothing placed so far.
        /// </summary>
        public bool Test(int x, int y, int width, int height)
        {
            var rect = new System.Drawing.Rectangle(x, y, width, height);
            lock (_placed)
            {
                foreach (var placed in _placed)
                {
                    if (placed.Key.IntersectsWith(rect))
                        return false;
                }
            }
            return true;
        }

        public void Place(int x, int y, int width, int height)
        {
            Place(x, y, width, height, 0, 0d, RenderMask.Both);
        }

        public void Place(System.Drawing.Rectangle rectangle, int margin, float angle)
        {
            Place(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, margin, angle, RenderMask.Both);
        }

        /// <summary>
        /// Reserves the box that holds the rectangle turned by angle degrees about its centre,
        /// widened by margin pixels on every side.
        /// </summary>
        public void Place(int x, int y, int width, int height, int margin, double angle, RenderMask mask)
        {
            double radians = angle * Math.PI / 180;
            double cos = Math.Abs(Math.Cos(radians)), sin = Math.Abs(Math.Sin(radians));
            double w = width * cos + height * sin, h = width * sin + height * cos;
            double cx = x + width / 2d, cy = y + height / 2d;
            var rect = System.Drawing.Rectangle.FromLTRB((int)Math.Floor(cx - w / 2), (int)Math.Floor(cy - h / 2),
                                                         (int)Math.Ceiling(cx + w / 2), (int)Math.Ceiling(cy + h / 2));
            rect.Inflate(margin, margin);
            lock (_placed)
            {
                _placed.Add(new KeyValuePair<System.Drawing.Rectangle, RenderMask>(rect, mask));
            }
        }
    }
}
