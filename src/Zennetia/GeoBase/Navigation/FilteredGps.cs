using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// Passes on an inner GPS's positions, keeping the last heading while the vehicle is nearly
    /// stopped (a standing receiver's heading is noise).
    /// </summary>
    public class FilteredGps : IGps
    {
        private const double MinHeadingSpeedKmH = 5;
        private IGps innerGps;
        private Position position = new Position();
        private double lastHeading;

        public FilteredGps(IGps innerGps)
        {
            InnerGps = innerGps;
        }

        public IGps InnerGps
        {
            get { return innerGps; }
            set
            {
                if (innerGps != null)
                {
                    innerGps.Update -= InnerUpdated;
                    innerGps.GPSException -= InnerException;
                }
                innerGps = value;
                if (innerGps != null)
                {
                    innerGps.Update += InnerUpdated;
                    innerGps.GPSException += InnerException;
                }
            }
        }

        public Position Position
        {
            get { return position; }
        }

        public bool PoweredUp
        {
            get { return innerGps != null && innerGps.PoweredUp; }
        }

        public event EventHandler Update;

        public event Action<Exception> GPSException;

        public void PowerUp()
        {
            if (innerGps != null)
                innerGps.PowerUp();
        }

        public void PowerDown()
        {
            if (innerGps != null)
                innerGps.PowerDown();
        }

        private void InnerUpdated(object sender, EventArgs e)
        {
            Position raw = innerGps.Position;
            var filtered = new Position(raw.PositionNumber)
            {
                location = raw.location, heading = raw.heading, speed = raw.speed, units = raw.units,
                TickCount = raw.TickCount, time = raw.time, quality = raw.quality
            };
            if (MathUtil.ConvertUnits(raw.speed, raw.units, SpeedUnit.KilometersPerHour) < MinHeadingSpeedKmH)
                filtered.heading = lastHeading;
            lastHeading = filtered.heading;
            position = filtered;
            if (Update != null)
                Update(this, e);
        }

        private void InnerException(Exception ex)
        {
            if (GPSException != null)
                GPSException(ex);
        }
    }
}
