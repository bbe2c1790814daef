using System;

namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// How a SimulatedGps advances: by Step calls (Manual), by its own ticker (TickAutomatically),
    /// and whether it follows the route the navigation sets (FollowNavigation).
    /// </summary>
    [Flags]
    public enum SimulationMode
    {
        Manual = 0,
        TickAutomatically = 1,
        FollowNavigation = 2,
        Automatic = TickAutomatically | FollowNavigation
    }
}
