/*
 * Converts between latitude/longitude, a square spherical-Mercator world pixel plane, and a
 * rotated screen viewport, and works out which tiles cover that viewport. Each setter writes into
 * the shared MapOptions and then calls Recalculate under syncRoot. Recalculate rebuilds the world
 * size, the center's world pixel, the forward and inverse screen matrices, and the margin-inflated
 * tile rectangle. The conversion methods read only those cached values. Screen-to-geo runs
 * ScreenToWorld then WorldToLatLon, geo-to-screen runs LatLonToWorld then WorldToScreen, and
 * Normalize clamps and wraps coordinates on both paths.
 */
using System;
namespace App.Geocoding
{
    internal class SynchronizedMapView : MapProjection
    {
        #region Private Fields

        private MapOptions options;

        /// <summary>
        /// World pixel of options.Center. WorldToScreen subtracts it before transforming, and
        /// ScreenToWorld adds it back afterwards.
        /// </summary>
        private System.Drawing.Point centerPixel;

        /// <summary>
        /// World-pixel box around all four rotated screen corners, grown by pixelMargin on every
        /// side.
        /// </summary>
        private System.Drawing.Rectangle worldBounds;

        /// <summary>
        /// Tile indices of the covered area: X and Y are the top-left tile, and Width and Height
        /// are inclusive tile counts.
        /// </summary>
        private System.Drawing.Rectangle tileBounds;

        /// <summary>
        /// Six GDI+ matrix elements in the order m11, m12, m21, m22, dx, dy, taking screen pixels
        /// back to center-relative world pixels.
        /// </summary>
        private float[] inverseTransform;

        private float[] transform;

        /// <summary>
        /// Width and height of the whole world in pixels at the current zoom.
        /// </summary>
        private int worldSize;

        /// <summary>
        /// Extra world pixels added around the visible area before tiles are chosen.
        /// </summary>
        private uint pixelMargin = 150u;

        private object syncRoot = new object();

        #endregion
        #region Constructors

        internal SynchronizedMapView(
            MapOptions mapOptions)
        {
            options = mapOptions;
            Recalculate();
        }

        /// <summary>
        /// Builds its own MapOptions from the other view's options and recomputes. pixelMargin
        /// starts at the field default, not at the other view's value.
        /// </summary>
        internal SynchronizedMapView(
            SynchronizedMapView other)
        {
            options =
                new MapOptions(other.options);
            Recalculate();
        }

        #endregion

        #region Public Properties

        public double Heading
        {
            get { return options.Heading; }
            set
            {
                lock (syncRoot)
                {
                    options.Heading = value;
                    Recalculate();
                }
            }
        }

        #endregion
        #region Internal Properties

        internal Zennetia.GeoBase.LatLon Center
        {
            get { return options.Center; }
            set
            {
                lock (syncRoot)
                {
                    options.Center = value;
                    Recalculate();
                }
            }
        }

        internal int ZoomLevel
        {
            get { return options.ZoomLevel; }
            set
            {
                lock (syncRoot)
                {
                    // An out-of-range or unchanged level is not stored, but Recalculate still runs
                    // either way.
                    if (value >= 0 && value < Zooms.Length &&
                        options.ZoomLevel != value)
                    {
                        options.ZoomLevel = value;
                    }
                    Recalculate();
                }
            }
        }

        internal int ZoomScale
        {
            get
            {
                lock (syncRoot)
                {
                    // The multiplier for the current level, which Recalculate uses when deriving
                    // worldSize.
                    return Zooms[ZoomLevel];
                }
            }
        }

        internal int TileSize
        {
            get { return options.TileSize; }
            set
            {
                lock (syncRoot)
                {
                    options.TileSize = value;
                    Recalculate();
                }
            }
        }

        internal int TilesPerSuperTile
        {
            get { return options.TilesPerSuperTile; }
            set
            {
                lock (syncRoot)
                {
                    options.TilesPerSuperTile = value;
                    Recalculate();
                }
            }
        }

        internal int[] Zooms
        {
            get { return options.Zooms; }
            set
            {
                lock (syncRoot)
                {
                    options.Zooms = value;
                    Recalculate();
                }
            }
        }

        #endregion
        #region Public Properties

        public System.Drawing.Size ViewSize
        {
            get { return options.Size; }
            set
            {
                lock (syncRoot)
                {
                    options.Size = value;
                    Recalculate();
                }
            }
        }

        #endregion
        #region Private Properties

        private int ViewWidth
        {
            get { return options.Size.Width; }
        }

        private int ViewHeight
        {
            get { return options.Size.Height; }
        }

        #endregion
        #region Internal Properties

        internal int TileGridHeight
        {
            get
            {
                lock (syncRoot)
                {
                    return tileBounds.Height;
                }
            }
        }

        internal int TileGridWidth
        {
            get
            {
                lock (syncRoot)
                {
                    return tileBounds.Width;
                }
            }
        }

        internal uint PixelMargin
        {
            get
            {
                lock (this)
                {
                    return pixelMargin;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    if (value != pixelMargin)
                    {
                        pixelMargin = value;
                        Recalculate();
                    }
                }
            }
        }

        internal System.Drawing.Point CenterPixel
        {
            get
            {
                lock (syncRoot)
                {
                    return centerPixel;
                }
            }
        }

        #endregion
        #region Public Properties

        public double ViewMetersPerPixel
        {
            get
            {
                lock (syncRoot)
                {
                    // Averages distance over half the view width along the screen's horizontal
                    // midline, so with a heading the measured line is rotated on the ground.
                    Zennetia.GeoBase.LatLon leftEdge =
                        ScreenToLatLon(new System.Drawing.Point(0, ViewHeight / 2));
                    Zennetia.GeoBase.LatLon middle =
                        ScreenToLatLon(
                            new System.Drawing.Point(ViewWidth / 2, ViewHeight / 2));
                    return leftEdge.DistanceTo(middle,
                                                                  Zennetia.GeoBase.DistanceUnit.METERS) /
                           (ViewWidth / 2);
                }
            }
        }

        public double MetersPerPixel
        {
            get
            {
                lock (syncRoot)
                {
                    // Samples 10 world pixels east of the center at the center's latitude, so the
                    // result ignores heading and view size.
                    System.Drawing.Point centerWorld =
                        LatLonToWorld(options.Center);
                    Zennetia.GeoBase.LatLon offsetLocation =
                        WorldToLatLon(
                            new System.Drawing.Point(centerWorld.X + 10, centerWorld.Y));
                    Zennetia.GeoBase.LatLon centerLocation =
                        options.Center;
                    return centerLocation.DistanceTo(offsetLocation,
                                                                  Zennetia.GeoBase.DistanceUnit.METERS) / 10;
                }
            }
        }

        #endregion
        #region Private Methods

        private void Recalculate()
        {
            // For example, 1 tile per super-tile, zoom scale 4 and 256-pixel tiles give a
            // 1024-pixel world.
            worldSize = TilesPerSuperTile * ZoomScale *
                                          TileSize;
            // Must be set before the ScreenToWorld calls below, because they add centerPixel.
            centerPixel = LatLonToWorld(options.Center);
            System.Drawing.Point topLeftTile;
            System.Drawing.Point bottomRightTile;
            using (System.Drawing.Drawing2D.Matrix matrix = new System.Drawing.Drawing2D.Matrix())
            {
                // GDI+ prepends by default, so points are rotated by -Heading first and then
                // shifted to the view center.
                matrix.Translate((float)(ViewWidth / 2),
                                                            (float)(ViewHeight / 2));
                matrix.Rotate((float)-Heading);
                transform = matrix.Elements;
                using (System.Drawing.Drawing2D.Matrix inverse = matrix.Clone())
                {
                    // The inverse takes screen points back to center-relative world points for
                    // ScreenToWorld.
                    inverse.Invert();
                    inverseTransform = inverse.Elements;
                }
            }
            // Starts as a zero-size box at the top-left screen corner mapped into the world. The
            // other three corners then stretch it, which covers any rotation.
            worldBounds =
                new System.Drawing.Rectangle(ScreenToWorld(new System.Drawing.Point(0, 0)), new System.Drawing.Size());
            ExpandToInclude(ref worldBounds,
                                              ScreenToWorld(new System.Drawing.Point(ViewWidth, 0)));
            ExpandToInclude(ref worldBounds,
                                              ScreenToWorld(new System.Drawing.Point(0, ViewHeight)));
            ExpandToInclude(ref worldBounds,
                                              ScreenToWorld(new System.Drawing.Point(ViewWidth, ViewHeight)));
            worldBounds.Inflate((int)pixelMargin, (int)pixelMargin);
            // WorldToTile floors, so negative world coordinates land in negative tile indices.
            topLeftTile = WorldToTile(new System.Drawing.Point(worldBounds.Left,
                                                                   worldBounds.Top));
            bottomRightTile = WorldToTile(new System.Drawing.Point(worldBounds.Right,
                                                                   worldBounds.Bottom));
            // The +1 makes the counts inclusive: corner tiles 3 and 5 give a width of 3.
            tileBounds = new System.Drawing.Rectangle(topLeftTile.X, topLeftTile.Y,
                                       1 + bottomRightTile.X - topLeftTile.X,
                                       1 + bottomRightTile.Y - topLeftTile.Y);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Grows bounds just enough to contain point. For example, bounds {X=10, Width=5} with
        /// point X=4 become {X=4, Width=11}, and with point X=20 become {X=10, Width=10}.
        /// </summary>
        private static void ExpandToInclude(ref System.Drawing.Rectangle bounds,
                                            System.Drawing.Point point)
        {
            if (point.X < bounds.Left)
            {
                bounds.Width += bounds.X - point.X;
                bounds.X = point.X;
            }
            else if (point.X > bounds.Right)
            {
                bounds.Width = point.X - bounds.X;
            }
            if (point.Y < bounds.Top)
            {
                bounds.Height += bounds.Y - point.Y;
                bounds.Y = point.Y;
            }
            else if (point.Y > bounds.Bottom)
            {
                bounds.Height = point.Y - bounds.Y;
            }
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// Returns a new Matrix from the cached elements. The caller owns it and should dispose it.
        /// </summary>
        internal System.Drawing.Drawing2D.Matrix GetTransform()
        {
            lock (syncRoot)
            {
                float[] elements = transform;
                return new System.Drawing.Drawing2D.Matrix(elements[0], elements[1],
                                        elements[2], elements[3],
                                        elements[4], elements[5]);
            }
        }

        /// <summary>
        /// Does not lock. It reads centerPixel and transform as they stand, while LatLonToScreen
        /// wraps it in the lock.
        /// </summary>
        internal System.Drawing.Point WorldToScreen(System.Drawing.Point point)
        {
            point.X -= centerPixel.X;
            point.Y -= centerPixel.Y;
            return ApplyTransform(transform, point);
        }

        internal System.Drawing.Point ScreenToWorld(System.Drawing.Point point)
        {
            System.Drawing.Point result =
                ApplyTransform(inverseTransform, point);
            result.X += centerPixel.X;
            result.Y += centerPixel.Y;
            return result;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Applies x' = x·m11 + y·m21 + dx and y' = x·m12 + y·m22 + dy. The int cast truncates
        /// toward zero rather than rounding.
        /// </summary>
        private System.Drawing.Point ApplyTransform(float[] elements,
                                                    System.Drawing.Point point)
        {
            int x = (int) (point.X * elements[0] +
                                                     point.Y * elements[2] +
                                                     elements[4]);
            int y = (int) (point.X * elements[1] +
                                                      point.Y * elements[3] +
                                                      elements[5]);
            return new System.Drawing.Point(x, y);
        }

        /// <summary>
        /// Floor division keeps tiles aligned across zero: with 256-pixel tiles, world x -1 gives
        /// tile -1 rather than 0.
        /// </summary>
        private System.Drawing.Point WorldToTile(System.Drawing.Point point)
        {
            return new System.Drawing.Point((int) Math.Floor((double) point.X / TileSize),
                                            (int) Math.Floor((double) point.Y / TileSize));
        }

        #endregion
        #region Internal Methods

        internal Zennetia.GeoBase.LatLon ScreenToLatLon(System.Drawing.Point screenPoint)
        {
            lock (syncRoot)
            {
                return WorldToLatLon(ScreenToWorld(screenPoint));
            }
        }

        internal System.Drawing.Point LatLonToScreen(Zennetia.GeoBase.LatLon location)
        {
            lock (syncRoot)
            {
                return WorldToScreen(LatLonToWorld(location));
            }
        }

        internal bool IsVisible(Zennetia.GeoBase.LatLon location)
        {
            return IsVisible(location, 0);
        }

        internal bool IsVisible(Zennetia.GeoBase.LatLon location, int margin)
        {
            System.Drawing.Point screenPoint = LatLonToScreen(location);
            // The margin shrinks the accepted rectangle on every side, and both edges are
            // inclusive.
            return (screenPoint.X >= margin && screenPoint.Y >= margin) &&
                   (screenPoint.X <= ViewSize.Width - margin) &&
                   screenPoint.Y <= ViewSize.Height - margin;
        }

        /// <summary>
        /// halfSpan is half the number of tiles across the world, because worldSize / TileSize
        /// equals TilesPerSuperTile × ZoomScale. The grid position is therefore offset by that
        /// half-count. For example, halfSpan 2, tileBounds.X 1 and column 0 give X = -1.
        /// </summary>
        internal System.Drawing.Point GetTileCenter(int row,
                                                 int column)
        {
            lock (syncRoot)
            {
                int halfSpan = TilesPerSuperTile * ZoomScale / 2;
                return new System.Drawing.Point(tileBounds.X - halfSpan + column,
                                 tileBounds.Y - halfSpan + row);
            }
        }

        /// <summary>
        /// World pixel of the top-left corner of the tile at a grid row and column, counted from
        /// tileBounds. For example, 256-pixel tiles, tileBounds.X 3 and column 1 give X = 1024.
        /// </summary>
        internal System.Drawing.Point GetTileOrigin(int row,
                                                  int column)
        {
            lock (syncRoot)
            {
                return new System.Drawing.Point(TileSize * (column + tileBounds.X),
                                 TileSize * (row + tileBounds.Y));
            }
        }

        /// <summary>
        /// Forward spherical Mercator with the origin shifted to the world's top-left corner. For
        /// example, in a 1024-pixel world, lon 90 gives x = 256 + 512 = 768, and lat 0 gives
        /// log(tan(π/4)) = 0, so y = 512.
        /// </summary>
        private System.Drawing.Point LatLonToWorld(Zennetia.GeoBase.LatLon location)
        {
            location = Normalize(location);
            double radius =
                worldSize / (2 * Math.PI);
            int x =
                (int) Math.Round((location.Lon / 360) * worldSize);
            int y =
                (int)
                Math.Round(radius *
                           Math.Log(Math.Tan(Math.PI / 4 + (location.Lat * Math.PI) / 360)));
            x += worldSize / 2;
            // Mercator y grows northward, while pixel y grows downward, so the axis is flipped
            // around the middle.
            y = worldSize / 2 - y;
            return new System.Drawing.Point(x, y);
        }

        private Zennetia.GeoBase.LatLon WorldToLatLon(System.Drawing.Point worldPoint)
        {
            // Undoes the centering and the y flip from LatLonToWorld before dividing by the
            // radius.
            double lat = worldSize / 2d - worldPoint.Y;
            double lon = worldPoint.X - worldSize / 2d;
            double radius =
                worldSize / (2 * Math.PI);
            lon /= radius;
            lon = (lon * 180) / Math.PI;
            lat /= radius;
            // atan(sinh(v)) is the inverse Mercator latitude. For example, a world y at the exact
            // middle gives v = 0 and latitude 0.
            lat =
                Math.Atan((Math.Exp(lat) - Math.Exp(-lat)) / 2) *
                180 / Math.PI;
            return Normalize(new Zennetia.GeoBase.LatLon(lat, lon));
        }

        private static Zennetia.GeoBase.LatLon Normalize(Zennetia.GeoBase.LatLon location)
        {
            double lat = location.Lat;
            double lon = location.Lon;
            // Clamping to ±85 keeps tan and log finite near the poles.
            lat = Math.Max(Math.Min(lat, 85), -85);
            // C# % keeps the sign of the dividend: 370 becomes 10, -190 stays -190 and then
            // becomes 170, and 540 becomes 180 and is left at 180.
            lon %= 360;
            if (lon > 180)
            {
                lon -= 360;
            }
            else if (lon < -180)
            {
                lon += 360;
            }
            return new Zennetia.GeoBase.LatLon(lat, lon);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Wrapper that splits LatLonToScreen's point into separate screen coordinates.
        /// </summary>
        public void LatLonToPixel(out int x, out int y,
                                   Zennetia.GeoBase.LatLon location)
        {
            System.Drawing.Point screenPoint = LatLonToScreen(location);
            x = screenPoint.X;
            y = screenPoint.Y;
        }

        public Zennetia.GeoBase.LatLon PixelToLatLon(int x, int y)
        {
            return ScreenToLatLon(new System.Drawing.Point(x, y));
        }
        #endregion
    }
}
