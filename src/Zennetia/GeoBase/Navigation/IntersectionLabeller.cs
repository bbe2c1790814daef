using System.Drawing;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>Labels the street at a position (the map centre or the vehicle) at the bottom of the map.</summary>
    public class IntersectionLabeller : IMapRenderer
    {
        private LatLon lastLocation = LatLon.Empty;
        private string street;

        public IntersectionLabeller()
        {
            Font = new Font(FontFamily.GenericSansSerif, 10);
        }

        public Font Font { get; set; }

        public RenderMode RequiredRendermodes
        {
            get { return RenderMode.Labelling; }
        }

        /// <summary>Looks up the street at location when it has moved more than 5 m.</summary>
        public void UpdatePosition(LatLon location, double heading)
        {
            if (!location.IsValid || (lastLocation.IsValid && location.DistanceTo(lastLocation, DistanceUnit.METERS) <= 5))
                return;
            lastLocation = location;
            GeoCodeFull full = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(location) { Heading = heading });
            street = full != null && full.Address != null ? full.Address.PrimaryName : null;
        }

        public void Render(Graphics graphics, RenderContext rc)
        {
            if (string.IsNullOrEmpty(street))
                return;
            SizeF size = graphics.MeasureString(street, Font);
            float x = (rc.Map.Size.Width - size.Width) / 2, y = rc.Map.Size.Height - size.Height - 4;
            graphics.FillRectangle(Brushes.White, x - 2, y, size.Width + 4, size.Height);
            graphics.DrawString(street, Font, Brushes.Black, x, y);
        }
    }
}
