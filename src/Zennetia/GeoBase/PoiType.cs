namespace Zennetia.GeoBase
{
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// The category of a point of interest. A POI query asks the engine for a mask with bit
    /// (1 &lt;&lt; type) set for each type wanted, so there are at most 32 types.
    /// </summary>
    [Unobfuscated]
    public enum PoiType
    {
        Other = 0,
        Airport,
        TrainStation,
        Parking,
        FuelStation,
        Restaurant,
        Hotel,
        Shopping,
        Bank,
        Hospital,
        Police,
        School,
        TouristAttraction
    }
}
