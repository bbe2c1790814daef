namespace Zennetia.GeoBase.Navigation
{
    /// <summary>
    /// The kind of instruction a navigation event gives.
    /// </summary>
    public enum DirectionType
    {
        Departure,
        Turn,
        Bear,
        Sharp,
        UTurn,
        RbExit,
        FwExit,
        FwEnter,
        FwChange,
        GetInLane,
        TakeFerry,
        DisembarkFerry,
        Destination
    }
}
