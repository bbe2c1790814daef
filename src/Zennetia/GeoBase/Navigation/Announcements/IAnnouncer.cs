using System;

namespace Zennetia.GeoBase.Navigation.Announcements
{
    /// <summary>Speaks navigation instructions.</summary>
    public interface IAnnouncer : IDisposable
    {
        UnitSystem Units { get; set; }

        bool BellEnabled { get; set; }

        void SayMovement(NavigationEvent evt, NavigationEvent next, bool force);

        void SayArrival(NavigationEvent evt);

        void Bell();
    }
}
