using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Class used to draw a vehicle on a Map
    /// </summary>
    public class VehicleMarker : IMapRenderer
    {
        #region Data Members
        Navigator navigator;

        LinearGradientBrush onBrush;
        LinearGradientBrush offBrush;

        GraphicsPath arrowPath;
        Pen arrowPen;
        Pen offCoursePen;
        Pen circlePen;
        
        bool drawActual = true;
        Color color = Color.Red;
        Color offCourseColor = Color.Gray;

        int size = 20;
        //Threshold
        int threshold = 35;

        bool drawOffCourseMarker = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new vehicle marker bound to the navigator
        /// </summary>
        /// <param name="nav">The navigator</param>
        public VehicleMarker(Navigator nav)
        {
            navigator = nav;

            // Dashed blue circle drawn around the marker; DashStyle must be Custom for DashPattern
            // to apply.
            circlePen = new Pen(Color.Blue);
            circlePen.DashStyle = DashStyle.Custom;
            circlePen.DashPattern = new float[] { 5f, 5f };
            circlePen.Width = 1.5f;

            arrowPen = new Pen(Color.Black);
            arrowPen.DashStyle = DashStyle.Dot;

            offCoursePen = new Pen(Color.Black);
            offCoursePen.EndCap = LineCap.ArrowAnchor;
            offCoursePen.Width = 2;

            // Setting Size through the property builds the brushes and arrow path; Render and
            // DrawIcon rely on them being non-null.
            this.Size = 30;
        }
        #endregion

        #region Properties

        public Navigator Navigator
        {
            get { return navigator; }
            set { navigator = value; }
        }

        /// <summary>
        /// Gets or sets the circle color.
        /// </summary>
        /// <value>The color of the circle.</value>
        public Color CircleColor
        {
            get { return circlePen.Color; }
            set { circlePen.Color = value; }
        }


        /// <summary>
        /// Gets or sets the circle dash style.
        /// </summary>
        /// <value>The circle dash style.</value>
        public DashStyle CircleDashStyle
        {
            get { return circlePen.DashStyle; }
            set { circlePen.DashStyle = value; }
        }


        /// <summary>
        /// Gets or sets the circle dash pattern.
        /// </summary>
        /// <value>The circle dash pattern.</value>
        public float[] CircleDashPattern
        {
            get { return circlePen.DashPattern; }
            set { circlePen.DashPattern = value; }
        }

        /// <summary>
        /// A Helper method that updates the marker
        /// </summary>
        private void Update()
        {
            // Brushes and path hold GDI+ handles, so the old ones are released before being
            // replaced on every property change.
            if (onBrush != null) onBrush.Dispose();
            if (offBrush != null) offBrush.Dispose();
            if (arrowPath != null) arrowPath.Dispose();

            // Gradient runs over the left half of the arrow, from half-intensity colour at x =
            // -size/2 to full colour at the centre line. E.g. Red (255,0,0) starts at (127,0,0).
            onBrush = new LinearGradientBrush(new Point(-size / 2, 0), new Point(0, 0), Color.FromArgb(color.R / 2, color.G / 2, color.B / 2), color);
            offBrush = new LinearGradientBrush(new Point(-size / 2, 0), new Point(0, 0), Color.FromArgb(offCourseColor.R / 2, offCourseColor.G / 2, offCourseColor.B / 2), offCourseColor);
            arrowPath = new GraphicsPath();
            // Arrow centred on the origin, tip at (0.5, -size) pointing up so the heading rotation
            // aims it; the tail notch sits at y = size/2. For size 30 the tail corners are at
            // (±15, 25.8).
            arrowPath.AddLines(new PointF[] { new PointF(0.5f, -size), new PointF(-size / 2f, size * 0.86f), new PointF(0.5f, size / 2f), new PointF(size / 2f, size * 0.86f), new PointF(0.5f, -size) });
        }
        /// <summary>
        /// Gets or sets a value indicating whether [draw actual].
        /// </summary>
        /// <value><c>true</c> if [draw actual]; otherwise, <c>false</c>.</value>
        public bool DrawActual
        {
            get { return drawActual; }
            set { drawActual = value; }
        }


        /// <summary>
        /// Gets or sets the color.
        /// </summary>
        /// <value>The color.</value>
        public Color Color
        {
            get { return color; }
            set { color = value; Update(); }
        }


        /// <summary>
        /// Gets or sets the color of the off course.
        /// </summary>
        /// <value>The color of the off course.</value>
        public Color OffCourseColor
        {
            get { return offCourseColor; }
            set { offCourseColor = value; Update(); }
        }


        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get { return size; }
            set { size = value; Update(); }
        }


        /// <summary>
        /// Gets or sets the off course threshold.
        /// </summary>
        /// <value>The off course threshold.</value>
        public int OffCourseThreshold
        {
            get { return threshold; }
            set { threshold = value; Update(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [draw off course marker].
        /// </summary>
        /// <value><c>true</c> if [draw off course marker]; otherwise, <c>false</c>.</value>
        public bool DrawOffCourseMarker
        {
            get { return drawOffCourseMarker; }
            set { drawOffCourseMarker = value; Update(); }
        }

        #endregion

        #region IMapRenderer Members

        /// <summary>
        /// Gets the rendermode that this discovery wants.
        /// </summary>
        public virtual RenderMode RequiredRendermodes
        {
            get
            {
                // Drawn after labels so the vehicle is not hidden under map text.
                return RenderMode.PostLabelling;
            }
        }

        /// <summary>
        /// Render the marker
        /// </summary>
        /// <param name="graphics">The graphics to render to</param>
        /// <param name="rc">The object that provides context information about the rendering preformed.</param>
        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            switch (rc.Mode)
            {
                default:
                    // Without a GPS source there is no position to draw, so nothing is rendered.
                    if (navigator.Gps == null) return;

                    Position pos = navigator.Gps.Position;
                    
                    // Extrapolation time in seconds since the last fix, capped at 1 so a stale fix
                    // moves the marker at most one second of travel. E.g. 400 ms elapsed gives
                    // 0.4; 3000 ms gives 1.
                    double delta = Math.Min(1, (Environment.TickCount - pos.TickCount) / 1000d);

                    // Despite the name this is a speed in meters per second; multiplied by delta
                    // it becomes meters travelled.
                    double dist = MathUtil.ConvertUnits(pos.speed, pos.units, SpeedUnit.MetersPerSecond);

                    double distance = dist * delta;

                    LatLon point = pos.location;

                    // An invalid fix draws nothing rather than a marker at a meaningless location.
                    if (!point.IsValid)
                        return;

                    //If we are not drawing the actual GPS position, then we have to move the marker forward
                    //by the a particular distance based on the speed and time since the last GPS message
                    if (!DrawActual)
                        point = MathUtil.MoveAhead(point, pos.heading, distance, DistanceUnit.METERS);

                    int x, y;
                    rc.Map.LatLontoXY(out x, out y, point);

                    LatLon snapped = navigator.SnapPoint(point);

                    switch (pos.quality.Mode)
                    {
                        // A lost fix always uses the off-course brush at the raw position and
                        // skips snapping, whatever DrawOffCourseMarker says.
                        case GpsFixType.FixNone:
                            
                            DrawIcon(x, y, pos.heading, size, CircleMode.On, offBrush, graphics, rc);

                            return;
                    }

                    // Snapping is only tried when directions exist and the snapped point is valid;
                    // otherwise the raw position is drawn.
                    if (navigator.Directions != null && snapped.IsValid)
                    {
                        int snappedX, snappedY;
                        rc.Map.LatLontoXY(out snappedX, out snappedY, snapped);

                        int dx = x - snappedX;
                        int dy = y - snappedY;

                        // Compares squared pixel distances so no square root is needed. With
                        // threshold 35, a marker up to 35 px from the route (dx*dx + dy*dy <=
                        // 1225) snaps onto it, unless the navigator already reports off course.
                        if (!navigator.IsOffCourse && dx * dx + dy * dy <= (threshold * threshold))
                        {
                            DrawIcon(snappedX, snappedY, pos.heading, size, CircleMode.On, onBrush, graphics, rc);

                            return;
                        }
                        else
                        {
                            // Off the route or past the threshold: drawn at its own position, and
                            // shown in the off-course colour only when DrawOffCourseMarker is set.
                            DrawIcon(x, y, pos.heading, size, CircleMode.On, drawOffCourseMarker ? offBrush : onBrush, graphics, rc);

                            return;
                        }
                    }

                    DrawIcon(x, y, pos.heading, size, CircleMode.On, onBrush, graphics, rc);
                    return;

            }
        }

        /// <summary>
        /// Helper method that draws the icon for the current marker
        /// </summary>
        /// <param name="x">The x coordinate to draw at</param>
        /// <param name="y">The y coordinate to draw at</param>
        /// <param name="heading">The heading to the marker should be drawn at</param>
        /// <param name="size">The size of the marker</param>
        /// <param name="circle">The mode used to draw the circle</param>
        /// <param name="brush">The brush to use on the marker</param>
        /// <param name="graphics">The graphics to use</param>
        /// <param name="rc">The rendercontext to use</param>
        protected virtual void DrawIcon(int x, int y, double heading, int size, CircleMode circle, Brush brush, Graphics graphics, RenderContext rc)
        {
            // Get the actual heading
            heading -= rc.Map.Heading;

            // If in 2.5D mode we need to multiply all the y axes by 0.707
            float axisScale = (rc.Map.Perspective == MapPerspective.TwoPointFiveD) ? 0.707F : 1F;

            // Translate the transform to the correct location
            graphics.TranslateTransform((float)x, (float)y);

            // Rotate th transform to correct direction
            graphics.RotateTransform((float)heading);

            // If in 2.5D mode scale the transform
            if (rc.Map.Perspective == MapPerspective.TwoPointFiveD)
                graphics.ScaleTransform(1F, axisScale);

            // Draw filled icon with a black outline on top
            graphics.DrawPath(Pens.Black, arrowPath);
            // Fill is applied after the outline, so it covers the inner half of the black stroke.
            graphics.FillPath(brush, arrowPath);

            // Reset the transform
            graphics.ResetTransform();

            // Draw a ellipsoid around the marker
            if (circle == CircleMode.On)
                graphics.DrawEllipse(circlePen, x - size * 1.2f, y - size * 1.2f * axisScale, size * 1.2f * 2, size * 1.2f * 2 * axisScale);
        }

        /// <summary>
        /// A emum with the different modes the guidance circle can be drawn in
        /// </summary>
        protected enum CircleMode
        {
            /// <summary>
            /// Do not draw a circle
            /// </summary>
            Off,
            /// <summary>
            /// Draw a single circle
            /// </summary>
            On,
        }
        #endregion
    }
}
