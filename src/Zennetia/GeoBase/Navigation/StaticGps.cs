using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>A GPS that always reports the same location.</summary>
    public class StaticGps : IGps
    {
        private readonly Position position = new Position();

        public StaticGps(double lat, double lon)
        {
            position.location = new LatLon(lat, lon);
            position.units = SpeedUnit.KilometersPerHour;
            position.time = DateTime.Now;
            position.TickCount = Environment.TickCount;
            position.quality = new GpsQuality { Mode = GpsFixType.FixType3d };
        }

        public Position Position
        {
            get { return position; }
        }

        public bool PoweredUp { get; private set; }

        public event EventHandler Update;

        public event Action<Exception> GPSException;

        public void PowerUp()
        {
            PoweredUp = true;
            if (Update != null)
                Update(this, EventArgs.Empty);
        }

        public void PowerDown()
        {
            PoweredUp = false;
        }
    }
}
