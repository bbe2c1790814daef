/*
 * Map markers that draw an icon at a geographic position across two render passes. In the
 * pre-labelling pass a visible pin converts its location to pixel coordinates, stores them in px
 * and py, and reserves its icon rectangle through rc.Place. In the pass named by RenderMode it
 * draws the icon at those stored coordinates, so drawing in the post-labelling pass relies on the
 * earlier pass having filled px and py. The directional variant also rotates the placed rectangle
 * and the drawn icon by its heading.
 */
using System;
using System.Drawing;

namespace Zennetia.GeoBase
{
    #region PushPin

    [Serializable]
    public class PushPin : IMapRenderer
    {
        #region Tag
        public object Tag;
        #endregion
        private LatLon _location;
        /// <summary>
        /// Pixel position set in the pre-labelling pass and reused when drawing, possibly in the
        /// later pass.
        /// </summary>
        protected int px, py;
        private int _icon;
        protected bool _alwaysOnTop;
        internal PushPin() { }

        public PushPin(LatLon location)
        {
            Location = new LatLon(location);
        }
        public PushPin(LatLon location, int icon) 
        {
            Location = new LatLon(location);
            _icon = icon;
        }

        public LatLon Location
        {
            set { _location = value; }
            get { return _location; }
        }


        public int Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }
        public bool AlwaysOnTop
        {
            set { _alwaysOnTop = value; }
            get { return _alwaysOnTop; }
        }

        #region Implementation of IMapRenderer

        public virtual RenderMode RequiredRendermodes
        {
            // Both passes are requested because Render reserves space in one and may draw in the
            // other.
            get { return RenderMode.PreLabelling | RenderMode.PostLabelling; }
        }

        public virtual void Render(Graphics graphics, RenderContext rc)
        {
            if (rc.Mode == RenderMode.PreLabelling && rc.Map.Contains(Location))
            {
                rc.Map.LatLontoXY(out px, out py, _location);
                rc.Place(ImageUtils.IconCache.Rectangle(Icon, px, py),0,0);
            }

            // With RenderMode PreLabelling the icon is drawn in the same pass right after
            // placement; with PostLabelling it is drawn later from the stored px and py.
            if (rc.Mode == RenderMode && rc.Map.Contains(Location))
                ImageUtils.IconCache.DrawIcon(graphics, px, py, Icon, false);
        }

        internal virtual RenderMode RenderMode
        {
            get 
            { 
                // Pins that are always on top, or any pin rendered while the current thread's
                // repository is a GeoStreamRepository, are drawn after labelling.
                if (AlwaysOnTop || (Repositories.Repository.CurrentThreadRepository is Repositories.GeoStreamRepository))
	                return RenderMode.PostLabelling; 
                else
	                return RenderMode.PreLabelling;
            }
        }

        #endregion
    }

    #endregion

    #region DirectionalPushPin

    [Serializable]
    public class DirectionalPushPin : PushPin
    {
        private float _heading;

        public DirectionalPushPin(LatLon location, float heading, int icon) : base(location)
        {
            Heading = heading;
            Icon = icon;
        }

        internal DirectionalPushPin() { }

        public DirectionalPushPin(LatLon location) : base(location)
        {
            _heading = 0;
        }

        public float Heading
        {
            // C# % keeps the sign, so 450 becomes 90 and -90 stays -90.
            set { _heading = value % 360; }
            get { return _heading; }
        }

        public override void Render(Graphics graphics, RenderContext rc)
        {
            // A zero heading falls back to the unrotated placement and drawing of the base class.
            if (_heading == 0)
            {
                base.Render(graphics, rc);
                return;
            }
            if (rc.Mode == RenderMode.PreLabelling && rc.Map.Contains(Location))
            {

                rc.Map.LatLontoXY(out px, out py, Location);
                // The placement angle is 90 minus the heading, so a heading of 30 places the
                // rectangle at 60.
                rc.Place(ImageUtils.IconCache.Rectangle(Icon, px, py),0,90f - _heading);
            }

            if (rc.Mode == RenderMode && rc.Map.Contains(Location))
                ImageUtils.IconCache.DrawIcon(graphics, px, py, Icon, _heading, false);
        }
    }
    #endregion
}
