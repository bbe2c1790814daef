namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// What a super tile's map draws: the local road map, a transparent overlay, or a road map over imagery.
    /// </summary>
    public enum MapType
    {
        LocalMap,
        MapOverlay,
        RoadMap
    }
}
