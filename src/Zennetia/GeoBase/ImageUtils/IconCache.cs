using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zennetia.GeoBase.ImageUtils
{
    /// <summary>
    /// The pin icons, drawn once per icon number and kept. An icon is a round-headed pin whose tip
    /// is the map point; the icon number picks its colour.
    /// </summary>
    public static class IconCache
    {
        private const int Width = 17;
        private const int Height = 25;
        private static readonly Color[] Colors =
            { Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Purple, Color.Teal, Color.Brown, Color.Magenta };
        private static readonly Dictionary<int, Bitmap> Icons = new Dictionary<int, Bitmap>();

        private static Bitmap Get(int icon)
        {
            lock (Icons)
            {
                Bitmap image;
                if (!Icons.TryGetValue(icon, out image))
                {
                    image = new Bitmap(Width, Height);
                    using (Graphics g = Graphics.FromImage(image))
                    using (Brush brush = new SolidBrush(Colors[Math.Abs(icon) % Colors.Length]))
                    {
                        g.SmoothingMode = SmoothingMode.AntiAlias;
                        g.FillPolygon(brush, new[] { new Point(3, 12), new Point(Width - 4, 12), new Point(Width / 2, Height - 1) });
                        g.FillEllipse(brush, 0, 0, Width - 1, Width - 1);
                        g.DrawEllipse(Pens.Black, 0, 0, Width - 1, Width - 1);
                        g.FillEllipse(Brushes.White, Width / 2 - 3, Width / 2 - 3, 6, 6);
                    }
                    Icons[icon] = image;
                }
                return image;
            }
        }

        /// <summary>
        /// A copy of the icon image; the caller disposes it.
        /// </summary>
        public static Image GetIcon(int icon)
        {
            Bitmap image = Get(icon);
            lock (Icons)
            {
                return new Bitmap(image);
            }
        }

        /// <summary>
        /// The screen rectangle of the icon whose tip is at (x, y).
        /// </summary>
        public static System.Drawing.Rectangle Rectangle(int icon, int x, int y)
        {
            return new System.Drawing.Rectangle(x - Width / 2, y - Height + 1, Width, Height);
        }

        public static void DrawIcon(Graphics graphics, int x, int y, int icon, bool highlight)
        {
            DrawIcon(graphics, x, y, icon, 0f, highlight);
        }

        /// <summary>
        /// Draws the icon turned by heading degrees about its tip; highlight adds a frame.
        /// </summary>
        public static void DrawIcon(Graphics graphics, int x, int y, int icon, float heading, bool highlight)
        {
            Bitmap image = Get(icon);
            GraphicsState state = graphics.Save();
            try
            {
                graphics.TranslateTransform(x, y);
                graphics.RotateTransform(heading);
                lock (Icons)
                {
                    graphics.DrawImage(image, -Width / 2, -Height + 1, Width, Height);
                }
                if (highlight)
                    graphics.DrawRectangle(Pens.Yellow, -Width / 2 - 1, -Height, Width + 1, Height + 1);
            }
            finally
            {
                graphics.Restore(state);
            }
        }

        /// <summary>
        /// The point of the icon, relative to its rectangle, where a balloon's pointer starts: the
        /// edge of the round head towards the balloon, or the top of the head when it has no place.
        /// </summary>
        public static Point GetBalloonAnchor(int icon, BalloonLocation location)
        {
            switch (location)
            {
                case BalloonLocation.NorthEast:
                    return new Point(Width - 3, 3);
                case BalloonLocation.NorthWest:
                    return new Point(2, 3);
                case BalloonLocation.SouthEast:
                    return new Point(Width - 3, Width - 4);
                case BalloonLocation.SouthWest:
                    return new Point(2, Width - 4);
                default:
                    return new Point(Width / 2, 0);
            }
        }
    }
}
