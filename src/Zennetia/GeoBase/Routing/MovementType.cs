using System;

namespace Zennetia.GeoBase.Routing
{
    /// <summary>
    /// What a driver does at a point of a route; a movement may combine several (Turn | Left).
    /// </summary>
    [Flags]
    public enum MovementType
    {
        None = 0,
        Depart = 1,
        Turn = 2,
        Arrive = 4,
        Left = 8,
        Right = 16,
        UTurn = 32,
        Roundabout = 64,
        LeaveFreeway = 128,
        JoinFreeway = 256,
        ChangeFreeways = 512,
        Split = 1024,
        SkipBypass = 2048,
        EmbarkFerry = 4096,
        DisembarkFerry = 8192
    }
}
