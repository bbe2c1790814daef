using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// A source of positions; Update is raised for each new Position once powered up.
    /// </summary>
    public interface IGps
    {
        Position Position { get; }

        void PowerUp();

        void PowerDown();

        bool PoweredUp { get; }

        event EventHandler Update;

        event Action<Exception> GPSException;
    }
}
