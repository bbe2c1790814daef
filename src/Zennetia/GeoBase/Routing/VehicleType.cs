namespace Zennetia.GeoBase.Routing
{
    using System;

    /// <summary>
    /// Kinds of vehicle, combined to say which may use a class of road.
    /// </summary>
    [Flags]
    public enum VehicleType
    {
        None = 0,
        Car = 1,
        Truck = 2
    }
}
